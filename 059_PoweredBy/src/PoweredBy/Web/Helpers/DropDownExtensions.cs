/*
 * Builds HTML for the form dropdowns that Razor views use, as extensions on the MVC HtmlHelper.
 * The Render*Section methods fill a format string with a label, a select control, an info icon and
 * info text, and wrapper attributes. They then wrap the result in an advanced-settings section
 * when a section condition is given. Every DropDownListForField overload ends in the six-argument
 * one. That overload settles the model prefix, the name and id attributes and the CSS class, then
 * calls the MVC DropDownList. Enum-based overloads take their items from GetItems, and
 * GetEnumDescriptions maps enum values to display text.
 */
namespace PoweredBy.Web.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;
    using System.Web.Mvc.Html;
    using PoweredBy.Common;

    public static partial class DropDownExtensions
    {
        /// <summary>
        /// Renders Model.Property divs
        /// </summary>
        /// <param name="helper">See extend</param>
        /// <param name="expression">Lambda expression to take information from</param>
        /// <param name="selectItems">Any IEnumerable</param>
        /// <param name="advancedSettingsSection">Condition for Advanced settings</param>
        /// <param name="wrapperAttributes">Wrapper div attributes</param>
        /// <param name="model">Model name in cshtml</param>
        /// <param name="ngIfAdvSectionCondition">Condition for Advanced settings</param>
        /// <param name="controlIdPostfix">Postfix for controled id</param>
        /// <returns>String - div with content</returns>
        public static MvcHtmlString RenderDropDownSection<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, IEnumerable<SelectListItem> selectItems,
            string advancedSettingsSection = null, object wrapperAttributes = null,
            string model = "", string ngIfAdvSectionCondition = null, string controlIdPostfix = null)
        {
            // The caller's selectItems become the options, and the advanced-settings condition is
            // turned into html attributes on the select through AnonymousObjectToHtmlAttributes.
            string content = String.Format(
                FormatStringInputDescriptionErrors,
                HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
                DropDownListForField(helper, expression, selectItems, model, HtmlHelper.AnonymousObjectToHtmlAttributes(new SectionChoice<string, string>(string.Empty, advancedSettingsSection)), controlIdPostfix),
                HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),
                HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),
                ConvertToClass(wrapperAttributes));

            // With no section condition the markup is returned bare; otherwise it is wrapped, and
            // ngIfAdvSectionCondition controls whether the wrapper is shown.
            if (advancedSettingsSection == null)
            {
                return new MvcHtmlString(content);
            }

            return helper.RenderAdvancedSettingSection(expression, advancedSettingsSection, content, ngIfAdvSectionCondition);
        }

        /// <summary>
        /// Renders Model.Property divs
        /// </summary>
        /// <param name="helper">See extend</param>
        /// <param name="expression">Lambda expression to take information from</param>
        /// <param name="advancedSettingsSection">Condition for Advanced settings</param>
        /// <param name="wrapperAttributes">Wrapper div attributes</param>
        /// <param name="model">Model name in cshtml</param>
        /// <param name="ngIfAdvSectionCondition">Condition for Advanced settings</param>
        /// <param name="controlIdPostfix">Postfix for controled id</param>
        /// <returns>String - div with content</returns>
        public static MvcHtmlString RenderDropDownSection<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression,
            string advancedSettingsSection = null, object wrapperAttributes = null,
            string model = "", string ngIfAdvSectionCondition = null, string controlIdPostfix = null) where TValue : struct
        {
            // TValue must be a struct because the options come from its own enum values, through
            // the overload that uses TValue as TEnum.
            string content = String.Format(
                FormatStringInputDescriptionErrors,
                HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
                DropDownListForField(helper, expression, new SectionChoice<string, string>(string.Empty, advancedSettingsSection), model, controlIdPostfix),
                HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),
                HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),
                ConvertToClass(wrapperAttributes));

            if (advancedSettingsSection == null)
            {
                return new MvcHtmlString(content);
            }

            return helper.RenderAdvancedSettingSection(expression, advancedSettingsSection, content, ngIfAdvSectionCondition);
        }

        public static MvcHtmlString RenderDropDownSectionWithWarning<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression,
            string advancedSettingsSection = null, object wrapperAttributes = null,
            string ngIfAdvSectionCondition = null, string controlIdPostfix = null) where TValue : struct
        {
            // This uses a different format string with a sixth argument, the warning label, in
            // addition to the five slots the plain section fills.
            string content = String.Format(
               FormatStringInputDescriptionErrorsWithDangerLabel,
               HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
               DropDownListForField(helper, expression, new SectionChoice<string, string>(string.Empty, advancedSettingsSection), null, controlIdPostfix),
               HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),
               HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),
               ConvertToClass(wrapperAttributes),
               HtmlExtensions.WarningLabelForField(helper, expression, controlIdPostfix));

            if (advancedSettingsSection == null)
            {
                return new MvcHtmlString(content);
            }

            return helper.RenderAdvancedSettingSection(expression, advancedSettingsSection, content, ngIfAdvSectionCondition);
        }

        public static MvcHtmlString RenderDropDownSectionSimple<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression,
            string advancedSettingsSection = null, object wrapperAttributes = null, string controlIdPostfix = null) where TValue : struct
        {
            // The info icon and info text slots are filled with empty strings, so the simple
            // control shows only the label and the select.
            string content = String.Format(
                FormatStringInputDescriptionErrors,
                HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
                DropDownListForField(helper, expression, new Choice<string>(string.Empty), string.Empty, controlIdPostfix),
                string.Empty,
                string.Empty,
                ConvertToClass(wrapperAttributes));

            // This variant never goes through the advanced-settings wrapping, whatever
            // advancedSettingsSection holds.
            return HtmlExtensions.RenderSimpleControl<TModel>(helper, content);
        }

        /// <summary>
        /// Turns an anonymous object such as new { ng_show = "x" } into attribute text for the
        /// wrapper div.
        /// </summary>
        private static string ConvertToClass(object wrapperAttributes)
        {
            if (wrapperAttributes == null)
            {
                return string.Empty;
            }

            RouteValueDictionary dict = HtmlHelper.AnonymousObjectToHtmlAttributes(wrapperAttributes);

            // Each key/value pair is formatted through FormatStringWrapperAttributes, and the
            // results are joined with single spaces.
            return String.Join(" ", dict.Select(t => string.Format(FormatStringWrapperAttributes, t.Key, t.Value)));
        }

        public static MvcHtmlString RenderValueListSection<TModel>(
            this HtmlHelper<TModel> helper,
            Expression<Func<TModel, IEnumerable<string>>> expression,
            string defaultErrorMessage = null, string advancedSettingsSection = null, string mouseover = null,
            string ngIfAdvSectionCondition = null, string controlIdPostfix = null)
        {
            // When advancedSettingsSection is null, the attribute gets a null value, because the
            // anonymous object is always created.
            IEnumerable<string> attributes = HtmlExtensions.ToHtmlAttributes(HtmlHelper.AnonymousObjectToHtmlAttributes(new { _parentEnableCondition = advancedSettingsSection }));
            // The property path of the list expression serves both as a slot in the format string
            // and as the field identifier inside the markup.
            string propertyPath = Helpers.GetExpressionsPropertyPath(expression);

            // Unlike the dropdown sections, the label and info icon come as one combined piece,
            // and the info text comes from GetInfoForField rather than InfoForField.
            string html = String.Format(
                FormatStringRenderValueListSection,
                HtmlExtensions.LabelAndInfoIconForField(helper, expression, controlIdPostfix),
                propertyPath,
                HtmlExtensions.GetInfoForField(helper, expression),
                HtmlExtensions.InfoIconIdForField(helper, expression, controlIdPostfix),
                defaultErrorMessage,
                mouseover,
                string.Join(" ", attributes));

            if (advancedSettingsSection == null)
            {
                return new MvcHtmlString(html);
            }

            return HtmlExtensions.RenderAdvancedSettingSection(helper, expression, advancedSettingsSection, html, ngIfAdvSectionCondition);
        }

        public static MvcHtmlString DropDownListForField<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, string controlIdPostfix) where TValue : struct
        {
            // Using TValue as TEnum means the property's own enum type supplies the options.
            return DropDownListForField<TModel, TValue, TValue>(helper, expression, null, controlIdPostfix);
        }

        public static MvcHtmlString DropDownListForField<TModel, TValue, TEnum>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, string controlIdPostfix) where TEnum : struct
        {
            // A separate TEnum lets a property whose type is not itself the enum, such as a
            // number, take its options from a given enum.
            return DropDownListForField<TModel, TValue, TEnum>(helper, expression, null, controlIdPostfix);
        }

        public static MvcHtmlString DropDownListForField<TModel, TValue, TEnum>(
            this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression,
            string modelName, string controlIdPostfix) where TEnum : struct
        {
            // The null html attributes become an empty dictionary when the enum overload calls
            // AnonymousObjectToHtmlAttributes.
            return DropDownListForField<TModel, TValue, TEnum>(helper, expression, null, modelName, controlIdPostfix);
        }

        /// <summary>
        /// Renders Model.Property dropDown control
        /// </summary>
        /// <param name="helper">See extend</param>
        /// <param name="expression">Lambda expression to take information from</param>
        /// <param name="htmlAttributes">Html attributes of the control</param>
        /// <param name="modelParam">Model name in cshtml</param>
        /// <param name="controlIdPostfix">Postfix for controled id</param>
        /// <returns>MvcHtmlString - "select" control</returns>
        public static MvcHtmlString DropDownListForField<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, object htmlAttributes, string modelParam = null, string controlIdPostfix = null) where TValue : struct
        {
            return DropDownListForField<TModel, TValue, TValue>(helper, expression, htmlAttributes, modelParam, controlIdPostfix);
        }

        /// <summary>
        /// Renders Model.Property dropDown control
        /// </summary>
        /// <param name="helper">See extend</param>
        /// <param name="expression">Lambda expression to take information from</param>
        /// <param name="selectList">Items of the list</param>
        /// <param name="modelParam">Model name in cshtml</param>
        /// <param name="controlIdPostfix">Postfix for controled id</param>
        /// <returns>MvcHtmlString - "select" control</returns>
        public static MvcHtmlString DropDownListForField<TModel, TValue>(
            this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, IEnumerable<SelectListItem> selectList, string modelParam = null, string controlIdPostfix = null)
        {
            // A fresh dictionary is passed below because the final overload adds class, name and
            // id entries to whatever dictionary it gets.
            string modelName = modelParam ?? HtmlExtensions.GetDefaultModelName();

            return DropDownListForField(helper, expression, selectList, modelName, new Dictionary<string, object>(), controlIdPostfix);
        }

        public static MvcHtmlString DropDownListForField<TModel, TValue, TEnum>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, object htmlAttributes, string modelParam = null, string controlIdPostfix = null) where TEnum : struct
        {
            // GetItems builds the options from TEnum, not from the property's own type.
            IEnumerable<SelectListItem> selectList = GetItems<TEnum>();

            string modelName = modelParam ?? HtmlExtensions.GetDefaultModelName();

            // The attribute object's public properties become the dictionary entries that the
            // final overload then fills in.
            return DropDownListForField(helper, expression, selectList, modelName, HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), controlIdPostfix);
        }

        public static MvcHtmlString DropDownListForFieldAuthenticationNoBasic<TModel, TValue>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, object htmlAttributes, string modelParam = null, string controlIdPostfix = null) where TValue : struct
        {
            return DropDownListForFieldAuthenticationNoBasic<TModel, TValue, TValue>(helper, expression, htmlAttributes, modelParam, controlIdPostfix);
        }

        public static MvcHtmlString DropDownListForFieldAuthenticationNoBasic<TModel, TValue, TEnum>(this HtmlHelper<TModel> helper,
           Expression<Func<TModel, TValue>> expression, object htmlAttributes, string modelParam = null, string controlIdPostfix = null) where TEnum : struct
        {
            // Options are removed when their display text is exactly "Basic"; the match is on
            // Text, not on the enum value.
            List<SelectListItem> selectList = GetItems<TEnum>().Where(item => item.Text != "Basic").ToList();

            string modelName = modelParam ?? HtmlExtensions.GetDefaultModelName();

            return DropDownListForField(helper, expression, selectList, modelName, HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), controlIdPostfix);
        }

        /// <summary>
        /// Maps each enum value to its DescriptionAttribute text, or to the member name when the
        /// attribute is missing.
        /// </summary>
        internal static Dictionary<TEnum, string> GetEnumDescriptions<TEnum>() where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            Array enums = Enum.GetValues(enumType);
            var descriptions = new Dictionary<TEnum, string>();

            foreach (object enumeratedValue in enums)
            {
                // The member name found here is used to look up the field that carries the
                // attribute.
                string name = enumeratedValue.ToString();

                var attribute =
                    (DescriptionAttribute)
                    Attribute.GetCustomAttribute(enumType.GetField(name), typeof(DescriptionAttribute));

                var value = attribute != null ? attribute.Description : name;

                // Add throws if two members share one underlying value, because both produce the
                // same key.
                descriptions.Add((TEnum)enumeratedValue, value);
            }

            return descriptions;
        }

        public static MvcHtmlString DropDownListForField<TModel, TValue>(
            this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression,
            IEnumerable<SelectListItem> selectList, string model, IDictionary<string, object> htmlAttributes, string controlIdPostfix)
        {
            // The caller's dictionary is changed in place: class, and maybe name and id, are added
            // to it.
            AddClassToControl(htmlAttributes);

            // An empty or null model means "use the default model name", while the
            // GetDefaultNoModelValue marker means "no prefix at all".
            if (string.IsNullOrEmpty(model))
            {
                model = HtmlExtensions.GetDefaultModelName();
            }
            else
            {
                if (model.Equals(HtmlExtensions.GetDefaultNoModelValue()))
                {
                    model = string.Empty;
                }
            }

            var propertyPath = (Helpers.GetExpressionsPropertyPath(expression));

            // A name is set only when the caller gave neither ng-model nor name. This keeps an
            // explicit binding, and it means a name always exists whenever ng-model is absent.
            if (!htmlAttributes.ContainsKey("ng-model") && !htmlAttributes.ContainsKey("name"))
            {
                // For example, model "vm" and path "Settings.Mode" are joined through
                // FormatStringConcatDots, and an empty model leaves just "Settings.Mode".
                var name = string.IsNullOrEmpty(model) ? propertyPath : string.Format(FormatStringConcatDots, model, propertyPath);
                htmlAttributes.Add("name", name);
            }

            // An id is filled in only when the caller passed an empty one. It prefers the ng-model
            // value, and name is safe to read here because of the rule above.
            if (htmlAttributes.ContainsKey("id") && string.IsNullOrEmpty(htmlAttributes["id"].ToString()))
            {
                string idValue = htmlAttributes.ContainsKey("ng-model") ? htmlAttributes["ng-model"].ToString() : htmlAttributes["name"].ToString();
                htmlAttributes["id"] = idValue;
            }

            // The postfix is added to the property name given to DropDownList, so "Mode" with "_2"
            // becomes "Mode_2". This lets the same property appear more than once on a page.
            string propertyName = string.IsNullOrEmpty(controlIdPostfix) ? propertyPath : string.Concat(propertyPath, controlIdPostfix);

            return SelectExtensions.DropDownList(helper, propertyName, selectList, htmlAttributes);
        }

        /// <summary>
        /// A caller's own class is kept as it is; the border class is added only when no class is
        /// given.
        /// </summary>
        private static void AddClassToControl(IDictionary<string, object> htmlAttributes)
        {
            if (!htmlAttributes.ContainsKey("class"))
            {
                htmlAttributes.Add("class", JQueryUiSupporter.CssClass.ControlsBorder);
            }
        }
    }
}
