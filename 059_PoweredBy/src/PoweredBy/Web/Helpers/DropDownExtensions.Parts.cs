namespace PoweredBy.Web.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;
    using PoweredBy.Localization.Attributes;

    /// <summary>
    /// The markup and item lists the drop-down helpers build their sections from.
    /// </summary>
    public static partial class DropDownExtensions
    {
        /// <summary>{0} label, {1} control, {2} info icon, {3} info text, {4} wrapper attributes.</summary>
        private const string FormatStringInputDescriptionErrors =
            "<div class=\"form-group\" {4}>{0}<div class=\"input-group\">{1}{2}</div>{3}</div>";

        /// <summary>As FormatStringInputDescriptionErrors, with {5} a warning label under the control.</summary>
        private const string FormatStringInputDescriptionErrorsWithDangerLabel =
            "<div class=\"form-group\" {4}>{0}<div class=\"input-group\">{1}{2}</div>{5}{3}</div>";

        /// <summary>One wrapper attribute: {0} name, {1} value.</summary>
        private const string FormatStringWrapperAttributes = "{0}=\"{1}\"";

        /// <summary>
        /// {0} label and info icon, {1} property path, {2} info text, {3} info icon id, {4} default
        /// error message, {5} mouse-over text, {6} further attributes.
        /// </summary>
        private const string FormatStringRenderValueListSection =
            "<div class=\"form-group\" {6}>{0}<textarea class=\"form-control\" name=\"{1}\" ng-model=\"{1}\" ng-list=\"&#10;\" ng-trim=\"false\" title=\"{5}\" aria-describedby=\"{3}\"></textarea>" +
            "<span class=\"help-block\">{2}</span><span class=\"text-danger\" ng-show=\"!{1}\">{4}</span></div>";

        /// <summary>A model name and a property path joined into one dotted name.</summary>
        private const string FormatStringConcatDots = "{0}.{1}";

        /// <summary>The items of an enum: its number as value, its description (or name) as text.</summary>
        internal static IEnumerable<SelectListItem> GetItems<TEnum>() where TEnum : struct
        {
            return GetEnumDescriptions<TEnum>().Select(pair => new SelectListItem
            {
                Value = Convert.ToInt64(pair.Key).ToString(),
                Text = pair.Value
            }).ToList();
        }

        /// <summary>As GetItems, for the inline editors of the summary page.</summary>
        internal static IEnumerable<SelectListItem> GetEnumListForEnum<TEnum>() where TEnum : struct
        {
            return GetItems<TEnum>();
        }

        /// <summary>
        /// As GetItems, with the text of a member's Localization attribute in the user's language
        /// where it has one.
        /// </summary>
        internal static IEnumerable<SelectListItem> GetEnumLocalizedSelectList<TEnum>() where TEnum : struct
        {
            var enumType = typeof(TEnum);
            return GetEnumDescriptions<TEnum>().Select(pair =>
            {
                var field = enumType.GetField(pair.Key.ToString());
                var localization = field == null ? null : (LocalizationAttribute)Attribute.GetCustomAttribute(field, typeof(LocalizationAttribute));
                return new SelectListItem
                {
                    Value = Convert.ToInt64(pair.Key).ToString(),
                    Text = localization != null ? localization.DisplayName : pair.Value
                };
            }).ToList();
        }
    }

    /// <summary>The CSS classes the page scripts (jQuery UI) style the controls by.</summary>
    internal static class JQueryUiSupporter
    {
        internal static class CssClass
        {
            public const string ControlsBorder = "ui-widget-content ui-corner-all";
        }
    }

    /// <summary>HTML attributes of a control in a section: its class and the section that enables it.</summary>
    internal sealed class SectionChoice<TClass, TCondition>
    {
        public SectionChoice(TClass cssClass, TCondition parentEnableCondition)
        {
            @class = cssClass;
            _parentEnableCondition = parentEnableCondition;
        }

        public TClass @class { get; }

        public TCondition _parentEnableCondition { get; }
    }

    /// <summary>HTML attributes of a control: its class only.</summary>
    internal sealed class Choice<TClass>
    {
        public Choice(TClass cssClass)
        {
            @class = cssClass;
        }

        public TClass @class { get; }
    }
}
