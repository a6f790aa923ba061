/*
 * Attribute tagging model properties with a description and parameter direction;
 * QueryFileGenerator reads the description by reflection to annotate generated SQL query
 * templates.
 */
using System;

namespace DrateVex.LabelPrinting.Models
{
    class CustomQueryParamAttribute:Attribute
    {
        public CustomQueryParamAttribute(string description,ParamType type=ParamType.In)
        {
            this.Description = description;
            this.Type = type;
        }
        public string Description
        {
            get;
            set;
        }

        public ParamType Type
        {
            get;
            set;
        }
    }
}
