// Stand-in for Grasshopper's help page formatter (Grasshopper.GUI.HTML): a plain HTML page of the object's help.
using System.Collections.Generic;
using System.Net;
using System.Text;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.HTML
{
    public class GH_HtmlFormatter
    {
        private readonly List<string> _remarks = new List<string>();

        public GH_HtmlFormatter() { }

        public GH_HtmlFormatter(IGH_InstanceDescription obj)
        {
            Title = obj?.Name;
            Description = obj?.Description;
        }

        public string Title { get; set; }
        public string Description { get; set; }

        public void AddRemark(string remark) => _remarks.Add(remark);

        public string HtmlFormat()
        {
            var sb = new StringBuilder();
            sb.Append("<html><head><title>").Append(WebUtility.HtmlEncode(Title)).Append("</title></head><body>");
            sb.Append("<h1>").Append(WebUtility.HtmlEncode(Title)).Append("</h1><p>").Append(Description).Append("</p>");
            foreach (var r in _remarks) sb.Append("<p><i>").Append(r).Append("</i></p>");
            return sb.Append("</body></html>").ToString();
        }
    }
}
