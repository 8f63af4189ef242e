/*
 * Server-side Razor helpers that emit AngularJS-bound markup for settings forms: labels, info
 * icons, summary table rows and advanced-setting wrappers, each keyed by the property path taken
 * from a model expression. Display names, descriptions and warning texts come from one
 * localization provider that is resolved when the class is first used. The label helpers narrow
 * their overloads down to an attribute dictionary, add a default title and then flatten the
 * dictionary into an attribute string. Several small feature checks and default client names are
 * also here for views to branch on.
 */
using PoweredBy.Common.User;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using PoweredBy.Common;

namespace PoweredBy.Web.Helpers
{
    public static class HtmlExtensions
    {
        public const string DEFAULT_CLIENT_MODEL = "data.model";

        public const string DEFAULT_CLIENT_NOMODEL = "none";

        public const string DEFAULT_CLIENT_FORM = "settingsForm";

        /// <summary>
        /// Used by IsNumeric; Char and Boolean are absent, so those types do not count as numeric.
        /// </summary>
        private static readonly HashSet<TypeCode> NUMERIC_TYPE_CODES;
        private static readonly ILocalizationProvider _localizationProvider;


        static HtmlExtensions()
        {
            // DependencyResolver must be configured before any member of this class is first
            // touched, because this runs once and the single provider instance is then shared by
            // every later call.
            _localizationProvider = DependencyResolver.Current.GetService<ILocalizationProvider>();
            NUMERIC_TYPE_CODES = new HashSet<TypeCode>
                                 {
                                     TypeCode.Byte, TypeCode.SByte, TypeCode.UInt16, TypeCode.UInt32,
                                     TypeCode.UInt64, TypeCode.Int16, TypeCode.Int32, TypeCode.Int64,
                                     TypeCode.Decimal, TypeCode.Double, TypeCode.Single
                                 };
        }

        public static MvcHtmlString LabelAndInfoIconForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string clientIdPostfix = null)
        {
            // The label and icon are built with the same postfix so their ids line up, and they
            // are separated by a newline in the markup.
            return new MvcHtmlString(
                $@"{LabelForField(helper, expression, (object)null, clientIdPostfix)}{Environment.NewLine}{InfoIconForField(helper, expression, clientIdPostfix)}");
        }

        public static MvcHtmlString InfoIconIdForField<TModel, TValue>(
            this HtmlHelper<TModel> helper, 
            Expression<Func<TModel, TValue>> expression, 
            string controlIdPostfix = null)
        {
            // The property path serves as the client id, so a postfix such as "2" turns
            // "Mail.Server" into "Mail.Server2", which keeps ids unique when one field is rendered
            // more than once.
            var controlId = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);

            if (!string.IsNullOrEmpty(controlIdPostfix))
            {
                controlId += controlIdPostfix;
            }

            return new MvcHtmlString(controlId);
        }

        public static MvcHtmlString LabelForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string controlIdPostfix = null)
        {
            return LabelForField(helper, expression, (object)null, controlIdPostfix);
        }

        public static MvcHtmlString LabelForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, object htmlAttributes, string controlIdPostfix = null)
        {
            // A null anonymous object becomes an empty dictionary here, so the dictionary overload
            // below can always add a title to it.
            return LabelForField(helper, expression, HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), controlIdPostfix);
        }

        public static MvcHtmlString LabelForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes, string controlIdPostfix = null)
        {
            System.Reflection.PropertyInfo pi = PoweredBy.Common.Helpers.GetExpressionsPropertyInfo(expression);
            // A required marker applies only to non-bool properties, since a checkbox value of
            // false is a valid answer.
            bool isRequired = PoweredBy.Common.Helpers.GetAttribute<LocalizedRequiredAttribute>(pi) != null && pi.PropertyType != typeof(bool);

            string label = LabelTextForField(helper, expression);

            // This adds an empty title to the caller's dictionary when it has none, so the
            // dictionary passed in is changed.
            AddDefaultTitle(htmlAttributes);

            string htmlAttrs = ToHtmlAttributesString(htmlAttributes);

            // Easier to put the whole element here rather than piece it together in the view
            var id = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
            // The for attribute keeps the bare path so it targets the input, while the label's own
            // id takes the postfix.
            var controlId = id;
            if (!string.IsNullOrEmpty(controlIdPostfix))
            {
                controlId += controlIdPostfix;
            }
            string ret = null;
            if (isRequired)
            {
                // The title is filled only for labels longer than 25 characters, for example a
                // 30-character name gets a tooltip and a 10-character one gets an empty title. The
                // asterisk is shown by Angular only while the bound value is falsy but not a
                // boolean, such as undefined, null, 0 or an empty string.
                ret = $@"<label id=""{controlId}.TextLabel"" for=""{id}"" title=""{(label.Length > 25 ? label : string.Empty)}"" {htmlAttrs}>
                            {label}<em ng-if=""({id} !== false && {id} !== true && !{id})"">*</em>
                         </label>";
            }
            else
            {
                ret = $@"<label id=""{controlId}.TextLabel"" for=""{id}"" title=""{(label.Length > 25 ? label : string.Empty)}"" {htmlAttrs}>
                            {label}
                         </label>";

            }
            return new MvcHtmlString(ret);
        }

        public static MvcHtmlString WarningLabelForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string controlIdPostfix = null)
        {
            return WarningLabelForField(helper, expression, (object)null, controlIdPostfix);
        }

        public static MvcHtmlString WarningLabelForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, object htmlAttributes, string controlIdPostfix = null)
        {
            return WarningLabelForField(helper, expression, HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), controlIdPostfix);
        }

        public static MvcHtmlString WarningLabelForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes, string controlIdPostfix = null)
        {
            // The text comes from the key on the property's LocalizationSettingWarningAttribute.
            string label = WarningLabelTextForField(helper, expression);
            AddDefaultTitle(htmlAttributes);

            string htmlAttrs = ToHtmlAttributesString(htmlAttributes);

            // Easier to put the whole element here rather than piece it together in the view
            var id = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);

            var controlId = id;
            if (!string.IsNullOrEmpty(controlIdPostfix))
            {
                controlId += controlIdPostfix;
            }
            // Same id and 25-character title rule as LabelForField, but emitted as a span with no
            // for attribute and no required marker.
            var ret = $@"<span id=""{controlId}.TextLabel"" title=""{(label.Length > 25 ? label : string.Empty)}"" {htmlAttrs}>{label}</span>";

            return new MvcHtmlString(ret);
        }

        public static MvcHtmlString RenderAdvSettingsAttrs<TModel, TValue>(
            this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression,
            string sectionName,
            string ngIfCondition = null,
            string className = "advanced-settings-field")
        {
            string controlId;
            // The out overload of GetExpressionsPropertyPath supplies the path used as the
            // editData key.
            PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression, out controlId);
            var ngIf = string.IsNullOrEmpty(ngIfCondition) ? "ng-if=\"" : ("ng-if=\"" + ngIfCondition + "\" && ");
            ngIf = ngIf + "editData['" + controlId + "'] == true \"";

            var ngShow = "ng-show=\"" + sectionName + "IsOpenned" + "\"" + " " + LabelTextForField(helper, expression);

            // Returns attributes, not an element. With sectionName "mail" and no condition the
            // result is roughly mail="advanced-settings-field" ng-if="editData['Path'] == true "
            // followed by ng-show="mailIsOpenned" and the field's label text.
            return new MvcHtmlString(" " + sectionName + "=\"" + className + "\"" + " " + ngIf + " " + ngShow);
        }

        public static string LabelTextForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression)
        {
            FieldInfo fieldInfo = _localizationProvider.Get(expression);

            return fieldInfo.DisplayName;
        }

        public static string WarningLabelTextForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression)
        {
            var pi = PoweredBy.Common.Helpers.GetExpressionsPropertyInfo(expression);
            // The property must carry LocalizationSettingWarningAttribute, because its
            // SettingWarningKey is read without a check.
            var warningAttr = PoweredBy.Common.Helpers.GetAttribute<LocalizationSettingWarningAttribute>(pi);

            return _localizationProvider.Get(warningAttr.SettingWarningKey);
        }

        public static MvcHtmlString SummaryRowForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string modelExpression)
        {
            var propName = GetDisplayNameForField(helper, expression);
            // In the interpolated string each doubled brace is one literal brace, so the second
            // cell becomes the Angular binding {{$ctrl.expr}}, and the row is shown only while
            // that expression is truthy.
            return new MvcHtmlString($@"<tr ng-show=""{"$ctrl." + modelExpression}""> <td class=""col-md-4"" id=""{propName}""> <label class=""pull-left control-label"">{propName}</label> </td> <td class=""col-md-8""> {{{{{"$ctrl." + modelExpression}}}}} </td> </tr>");
        }

        public static MvcHtmlString SummaryRowForEnumField<TModel, TValue>(
            this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression,
            string modelExpression) where TValue : struct
        {
            // Each select-list item gives a Value and Text pair that becomes one entry in a
            // client-side lookup object.
            var lop = DropDownExtensions.GetEnumLocalizedSelectList<TValue>().ToList();
            // For modelExpression "mode" with items 0/Off and 1/On this yields mode ===
            // 'undefined' ? '' : { '0': 'Off', '1': 'On' }[mode], so the summary cell shows the
            // localized name instead of the raw enum value.
            modelExpression = $@"{modelExpression} === 'undefined' ? '' : {{ {string.Join(", ", lop.Select(e => $@"'{e.Value}': '{e.Text}'").ToList())} }}[{modelExpression}]";

            var propName = GetDisplayNameForField(helper, expression);
            return new MvcHtmlString($@"<tr ng-show=""{"$ctrl." + modelExpression}""> <td class=""col-md-4"" id=""{propName}""> <label class=""pull-left control-label"">{propName}</label> </td> <td class=""col-md-8""> {{{{{"$ctrl." + modelExpression}}}}} </td> </tr>");
        }


        public static MvcHtmlString InfoIconForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string clientIdPostfix)
        {
            var id = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
            if (!string.IsNullOrEmpty(clientIdPostfix))
            {
                id += clientIdPostfix;
            }
            // Unlike InfoForField this emits no title, so the icon carries only the id that
            // matches the label.
            return new MvcHtmlString($@"<icon id=""{id}""></icon>");
        }

        public static MvcHtmlString InfoForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string controlIdPostfix = null)
        {
            FieldInfo fieldInfo = _localizationProvider.Get(expression);
            var controlId = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);

            // Here the postfix is appended whenever the path is non-empty, and a null postfix adds
            // nothing.
            if (!string.IsNullOrEmpty(controlId))
            {
                controlId += controlIdPostfix;
            }

            // Single quotes in the description are replaced with the localized "PlainSingleQuote"
            // text before it goes into the title attribute.
            return new MvcHtmlString($@"<icon id=""{controlId}"" title=""{fieldInfo.Description.Replace("'", _localizationProvider.Get("PlainSingleQuote"))}""></icon>");
        }

        public static string GetInfoForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression)
        {
            FieldInfo fieldInfo = _localizationProvider.Get(expression);

            return fieldInfo.Description;
        }

        public static string GetDisplayNameForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression)
        {
            FieldInfo fieldInfo = _localizationProvider.Get(expression);

            return fieldInfo.DisplayName;
        }

        public static string GetDefaultModelName()
        {
            return "ctrl."; // the bit prior to the control name
        }

        public static string GetDefaultNoModelValue()
        {
            return "undefined";
        }

        public static string GetDefaultFormName()
        {
            return "form";
        }

        public static bool IsNumeric(this Type type)
        {
            // Nullable types are unwrapped first, so int? counts as numeric just like int.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return IsNumeric(Nullable.GetUnderlyingType(type));
            }
            // Type.GetTypeCode returns an enum's underlying type code, so enum types also pass
            // this check.
            return NUMERIC_TYPE_CODES.Contains(Type.GetTypeCode(type));
        }

        public static IEnumerable<string> ToHtmlAttributes(IDictionary<string, object> attributes)
        {
            // Each pair becomes a token with a leading space, for example ` class="x"`, and the
            // value is written through its ToString form.
            return attributes.Select(p => string.Format(@" {0}=""{1}""", p.Key, p.Value));
        }

        public static string ToHtmlAttributesString(IDictionary<string, object> attributes)
        {
            string[] tokens = attributes.Select(p => string.Format(@" {0}=""{1}""", p.Key, p.Value)).ToArray();
            // The tokens are joined with no separator because each one already begins with a
            // space.
            return string.Join("", tokens);
        }

        private static void AddDefaultTitle(IDictionary<string, object> htmlAttributes)
        {
            // Add a default title attribute for tooltip popup
            if (!htmlAttributes.ContainsKey("title"))
            {
                htmlAttributes.Add("title", "");
            }
        }

        /// <summary>
        /// This and the next three checks always return false, so any view branch that depends on
        /// them never runs.
        /// </summary>
        public static bool IsOffice365DirectiveSet(this HtmlHelper helper)
        {
            return false;
        }

        public static bool IsDropboxDirectiveSet(this HtmlHelper helper)
        {
            return false;
        }

        public static bool IsLocalApp(this HtmlHelper helper)
        {
            return false;
        }

        public static bool IsCmOnline(this HtmlHelper helper)
        {
            return false;
        }

        public static bool OldUIEnabled(this HtmlHelper helper)
        {
            // When EnableBetaFeatures is absent the result stays true. A present value that
            // bool.TryParse cannot read, such as "yes", sets the result to false.
            var enable = true;

            if (ConfigurationManager.AppSettings["EnableBetaFeatures"] != null)
            {
                bool.TryParse(ConfigurationManager.AppSettings["EnableBetaFeatures"], out enable);
            }

            return enable;
        }

        public static string GetAdminUsersAction(this HtmlHelper helper)
        {
            // IsLocalApp always returns false, so this currently returns
            // "UserGroupsAdminUserView".
            if (IsLocalApp(helper))
            {
                return "LocalUserManagementAdminView";
            }
            return "UserGroupsAdminUserView";
        }

        public static bool IsUserInRole(this HtmlHelper helper, UserRole userRole)
        {
            var userInfoProvider = DependencyResolver.Current.GetService<IUserInfoProvider>();

            // This compares the numeric role values, so with a current role of 1 and a requested
            // role of 2 it returns true. It returns false when the provider or the current user is
            // missing.
            return userInfoProvider != null && userInfoProvider.CurrentUser != null && ((int)userInfoProvider.CurrentUser.Role <= (int)userRole);
        }

        public static MvcHtmlString RenderAdvancedSettingSection<TModel, TValue>(this HtmlHelper<TModel> helper, 
            Expression<Func<TModel, TValue>> expression, 
            string section, 
            string inputHtml, 
            string ngIfAdvSectionCondition)
        {
            string innerAttr = string.Empty;

            string propertyPath;
            PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression, out propertyPath);

            // The editData flag for the property gates the block, and an extra condition is added
            // when one is given. When there is no path, the condition alone is used.
            if (!string.IsNullOrEmpty(propertyPath))
            {
                innerAttr = string.IsNullOrEmpty(ngIfAdvSectionCondition)
                    ? $@"ng-if=""editData['{propertyPath}'] == true"""
                    : $@"ng-if=""editData['{propertyPath}'] == true"" && {ngIfAdvSectionCondition}""";
            }
            else if (!string.IsNullOrEmpty(ngIfAdvSectionCondition))
            {
                innerAttr = @"ng-if=""" + ngIfAdvSectionCondition + @"""";
            }

            return
                new MvcHtmlString(
                    $@"<div class=""form-group advanced-settings-field"" ng-show=""{section}IsOpenned"" {innerAttr}>
                            {LabelTextForField(helper, expression).Replace(": ", string.Empty)}
                            <div class=""col-md-7"">
                                {inputHtml}
                            </div>
                        </div>");
        }

        public static MvcHtmlString RenderAdvancedSettingSectionConditional<TModel, TValue>(this HtmlHelper<TModel> helper, 
            Expression<Func<TModel, TValue>> expression, string inputHtml, string ngIfAdvSectionCondition)
        {
            string innerAttr = string.Empty;

            string propertyPath;
            PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression, out propertyPath);

            // The condition given is used as is for ng-if, and the property path read above does
            // not affect the markup.
            innerAttr = @"ng-if=""" + ngIfAdvSectionCondition + @"""";
            return
                new MvcHtmlString(
                    $@"<div class=""form-group advanced-settings-field"" ng-show=""{string.Empty}IsOpenned"" {innerAttr}>
                            {LabelTextForField(helper, expression).Replace(": ", string.Empty)}
                            <div class=""col-md-7"">
                                {inputHtml}
                            </div>
                        </div>");
        }

        public static MvcHtmlString RenderSimpleControl<TModel>(this HtmlHelper<TModel> helper,
            string inputHtml)
        {
            return
                new MvcHtmlString(
                    inputHtml);
        }
    }
}
