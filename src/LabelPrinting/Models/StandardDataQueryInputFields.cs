/*
 * Standard inputs a data query receives as @ parameters: the can-print inputs plus Copies.
 * GenerateDefaultDataQuery lists each property with its attribute description in the template
 * header. Copies is a plain string, so nothing in this class checks that it is numeric.
 */
namespace DrateVex.LabelPrinting.Models
{
    public class StandardDataQueryInputFields
    {
        [CustomQueryParamAttribute("A custom data field defined in a Label Template", ParamType.In)]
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

        [CustomQueryParamAttribute("Number of copies for each label", ParamType.In)]
        public string Copies
        {
            get;
            set;
        }

    }
}
