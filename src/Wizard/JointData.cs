/*
 * Holds a joint's name plus its constraint, translation and transform data as untyped objects.
 */
namespace Wizard
{
    public class JointData
    {
        public string Name { get; set; }
        public object Constraints { get; set; }
        public object Translation { get; set; }
        public object AnimationTransform { get; set; }
        public object CombinedTransform { get; set; }
        public object BaseTransform { get; set; }
    }
}
