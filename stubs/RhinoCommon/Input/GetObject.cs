// Stand-in for RhinoCommon's object picking (Rhino's command line, a CAD host): there is no user to pick, so a
// get answers with the objects of the active document that pass its geometry filter.
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Object = 12 }
}

namespace Rhino.DocObjects
{
    public class ObjRef
    {
        private readonly RhinoObject _object;

        public ObjRef(RhinoObject obj) { _object = obj; }

        public System.Guid ObjectId => _object.Id;
        public RhinoObject Object() => _object;
        public GeometryBase Geometry() => _object.Geometry;
    }
}

namespace Rhino.Input.Custom
{
    public class GetObject
    {
        private List<ObjRef> _picked = new List<ObjRef>();
        private Rhino.Commands.Result _result = Rhino.Commands.Result.Nothing;

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        /// <summary>No user reads the prompt: the get answers from the document.</summary>
        public void SetCommandPrompt(string prompt) { }
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }

        public GetResult Get() => GetMultiple(1, 1);

        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            var candidates = RhinoDoc.ActiveDoc.Objects.GetObjectList(GeometryFilter).Select(o => new ObjRef(o)).ToList();
            _picked = maximumNumber > 0 ? candidates.Take(maximumNumber).ToList() : candidates;
            _result = _picked.Count >= minimumNumber && _picked.Count > 0 ? Rhino.Commands.Result.Success : Rhino.Commands.Result.Cancel;
            return _result == Rhino.Commands.Result.Success ? GetResult.Object : GetResult.Cancel;
        }

        public Rhino.Commands.Result CommandResult() => _result;
        public ObjRef Object(int index) => _picked[index];
        public ObjRef[] Objects() => _picked.ToArray();
    }
}
