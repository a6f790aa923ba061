using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;

namespace DrateVex.Web.Controllers
{
    /// <summary>
    /// Flags enums as select lists and as lists of names or descriptions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// In a controller, Resolver is MVC's; the services come from the program's own Resolver.
        /// </summary>
        public static T Resolve<T>(this IDependencyResolver resolver)
        {
            return Services.Resolver.Resolve<T>();
        }

        static IEnumerable<Enum> Flags(Type type, int value)
        {
            return Enum.GetValues(type).Cast<Enum>().Where(f => Convert.ToInt32(f) != 0 && (value & Convert.ToInt32(f)) == Convert.ToInt32(f));
        }

        static string Description(Enum flag)
        {
            var attr = (DescriptionAttribute)flag.GetType().GetField(flag.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
            return attr == null ? flag.ToString() : attr.Description;
        }

        /// <summary>
        /// One item for each flag in mask; the value is the flag's number.
        /// </summary>
        public static IEnumerable<SelectListItem> ToSelectListAll(Enum mask)
        {
            return Flags(mask.GetType(), Convert.ToInt32(mask)).Select(f => new SelectListItem { Text = Description(f), Value = Convert.ToInt32(f).ToString() });
        }

        /// <summary>
        /// One item for each flag set in value; the value is the flag's name.
        /// </summary>
        public static IEnumerable<SelectListItem> ToSelectList(this Enum value)
        {
            return Flags(value.GetType(), Convert.ToInt32(value)).Select(f => new SelectListItem { Text = f.ToString(), Value = f.ToString() });
        }

        public static IEnumerable<string> GetEnumFlagDescriptions(Type type, int value)
        {
            return Flags(type, value).Select(Description);
        }

        /// <summary>
        /// The numbers of the bits set in value.
        /// </summary>
        public static IEnumerable<string> GetFlagValues(int value)
        {
            return Enumerable.Range(0, 31).Select(b => 1 << b).Where(f => (value & f) != 0).Select(f => f.ToString());
        }

        public static int ParseFlagValues(IEnumerable<string> values)
        {
            return (values ?? new string[0]).Where(v => !string.IsNullOrEmpty(v)).Aggregate(0, (r, v) => r | int.Parse(v));
        }

        /// <summary>
        /// seed with the flags whose descriptions are given; unknown descriptions are skipped.
        /// </summary>
        public static int ParseFlagDescriptions(Enum seed, string[] descriptions)
        {
            var names = descriptions.Select(d => d.Trim()).ToList();
            return Enum.GetValues(seed.GetType()).Cast<Enum>().Where(f => names.Contains(Description(f), StringComparer.OrdinalIgnoreCase))
                .Aggregate(Convert.ToInt32(seed), (r, f) => r | Convert.ToInt32(f));
        }
    }
}
