/*
 * Control columns a data query may return; GenerateDefaultDataQuery lists them without the @
 * prefix in the template header. The nullable numeric types let an unset value stay null instead
 * of reading as zero. SERIALISE is a string whose meaningful values, per its description, are 1
 * and 2.
 */
namespace DrateVex.LabelPrinting.Models
{
    public class StandardDataQueryOutputFields
    {
        [CustomQueryParamAttribute("Do not return it will be automatically populated. Represents 1 based label count.", ParamType.Out)]
        public int? LABEL_INDEX
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Return total number of labels to be printed.", ParamType.Out)]
        public int? LABEL_COUNT
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Set to 1 or 2 if you require that the return items to be serialised, an unique sequential number will be applied for each label. DrateVex will generate unique value when this value is set to 1, when this value is set to 2 the unique number generation will performed by the currently integrated ERP.", ParamType.Out)]
        public string SERIALISE
        {
            get;
            set;
        }

        [CustomQueryParamAttribute("Do not return it will be automatically generated number when SERIALISE flags is set to 1 or 2", ParamType.Out)]
        public long? UniqueLabelId
        {
            get;
            set;
        }
    }
}
