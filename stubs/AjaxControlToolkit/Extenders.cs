// Stand-in for AjaxControlToolkit (not served by NuGet): plain controls that keep the properties
// that Back end's markup sets on the toolkit's extenders, and add no client behaviour.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class FilteredTextBoxExtender : Control
    {
        public string TargetControlID { get; set; }
        public string FilterType { get; set; }
        public string ValidChars { get; set; }
    }

    public class TextBoxWatermarkExtender : Control
    {
        public string TargetControlID { get; set; }
        public string WatermarkText { get; set; }
    }
}
