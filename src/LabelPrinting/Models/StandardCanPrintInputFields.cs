/*
 * Standard inputs a can-print query receives as @ parameters; GenerateDefaultCanDoQuery lists each
 * property with its attribute description in the template header. All are unconstrained strings
 * with no defaults, so each stays null until set.
 */
namespace DrateVex.LabelPrinting.Models
{
    public class StandardCanPrintInputFields
    {
        [CustomQueryParamAttribute("A custom data field defined in a Label Template",ParamType.In)]
        public string TemplateQueryString
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("An event that triggered printing", ParamType.In)]
        public string LabelPrintEvent
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("An operator name that initiated printing", ParamType.In)]
        public string Operator
        {
            get;
            set;
        }
        [CustomQueryParamAttribute("Serial number of the device that initiated printing", ParamType.In)]
        public string Device
        {
            get;
            set;
        }
    }
}
