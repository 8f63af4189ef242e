using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Helpers
{
	public static class TextBoxExtensions
	{
		public const string PASSWORD_ATTRIBUTE = "password";
		public const string TYPE_ATTRIBUTE = "type";
		public const string AUTOCOMPLETE_ATTRIBUTE = "autocomplete";


		/// <summary>
		/// Adds error class to a wrapper of the input field, adds ng- expressions if form is passed
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="form"></param>
		/// <returns></returns>
		public static MvcHtmlString ErrorClassExpressionForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string form = null, string controlIdPostfix = null) {
			var formName = form ?? HtmlExtensions.GetDefaultFormName();	// takes name from hidden field if not given, no form dirty - when the model given
			var propertyPath = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
			// The postfix is added to the property path and not to the form name, so two controls
			// for one property on the same form keep separate Angular state. This must match the
			// controlId built in TextBoxForField.
			var controlId = string.Format("{0}.{1}", formName, string.IsNullOrEmpty(controlIdPostfix) ? propertyPath : propertyPath + controlIdPostfix);	// ControlName.PropertyName
			// The group is marked as an error only when the control is invalid and has been edited
			// or the form submitted, so untouched fields do not show red on first load. The quotes
			// are encoded as &quot; because the whole expression sits inside a double-quoted
			// ng-class attribute.
			var sStart = string.Format("{{'form-group-danger' : (($root.{0}[&quot;{1}&quot;].$dirty || forms.$submitted) && $root.{0}[&quot;{1}&quot;].$invalid)}}", formName, controlId);
			return new MvcHtmlString(string.Format("ng-class=\"{0}\"", sStart));
		}
		/// <summary>
		/// Adds error class to a wrapper of the input field, adds ng- expressions if form is passed
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="form"></param>
		/// <returns></returns>
		public static MvcHtmlString ErrorClassExpressionForDateField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, Expression<Func<TModel, TValue>> expressionForSecondField, string form = null)
		{
			var formName = form ?? HtmlExtensions.GetDefaultFormName();	// takes name from hidden field if not given, no form dirty - when the model given
			var propertyPath = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
			var propertyPathForSecondField = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expressionForSecondField);
			var controlId = string.Format("{0}.{1}", formName, propertyPath);	// ControlName.PropertyName
			var controlIdForSecondField = string.Format("{0}.{1}", formName, propertyPathForSecondField);	// ControlName.PropertyName
			// Either field of the pair being dirty and either being invalid marks the whole group.
			// No postfix is supported here.
			var sStart = string.Format("{{'form-group-danger' : (($root.{0}[&quot;{1}&quot;].$dirty || $root.{0}[&quot;{2}&quot;].$dirty || forms.$submitted) && ($root.{0}[&quot;{1}&quot;].$invalid || $root.{0}[&quot;{2}&quot;].$invalid))}}", formName, controlId, controlIdForSecondField);
			return new MvcHtmlString(string.Format("ng-class=\"{0}\"", sStart));
		}

		/// <summary>
		/// Renders a wrapped textbox + info icon & info label + error messages, uses above methods
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="advancedSettingsSection">when not null, then an advanced setting icon is rendered</param>
		/// <returns></returns>
		public static MvcHtmlString RenderTextBoxSection<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string advancedSettingsSection, string controlIdPostfix = null) {
			return RenderTextBoxSection(helper, expression, null, null, advancedSettingsSection, controlIdPostfix);
		}

		/// <summary>
		/// Renders a wrapped textbox + info icon & info label + error messages, uses above methods
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="advancedSettingsSection">when not null, then an advanced setting icon is rendered</param>
		/// <returns></returns>
		public static MvcHtmlString RenderTextBoxSectionConditional<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string advancedSettingsSection, string controlIdPostfix = null)
		{
			return RenderTextBoxSection(helper, expression, null, null, advancedSettingsSection, controlIdPostfix);
		}

		/// <summary>
		/// Renders a wrapped textbox + info icon & info label + error messages, uses above methods
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="inputAttributes">render anonymous object in the format: { class: 'form-control' }</param>
		/// <param name="wrapperAttributes"></param>
		/// <param name="advancedSettingsSection">when not null, then an advanced setting icon is rendered</param>
		/// <returns></returns>
		public static MvcHtmlString RenderTextBoxSection<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, object inputAttributes = null, object wrapperAttributes = null, string advancedSettingsSection = null, string controlIdPostfix = null, string ngIfAdvSectionCondition = null) {
			var inpAttrs = HtmlHelper.AnonymousObjectToHtmlAttributes(inputAttributes);
			// The key is added even when advancedSettingsSection is null. Dictionary.Add throws if
			// the caller's inputAttributes already contain this key.
			inpAttrs.Add("advancedSettingsSection", advancedSettingsSection);	// data attribute for show/hide control ov other input

			// Placeholder {0} opens the div with the ng-class output, into which the readonly
			// fragment from ClassForReadonlyInput is merged; {6} adds the wrapper attributes.
			var sSection = string.Format(@"<div {0} {6}>
				{1}
				{2}
				{3}
				{4}
				{5}
			</div>",
					AddClassToNgClass(ErrorClassExpressionForField(helper, expression, controlIdPostfix: controlIdPostfix).ToHtmlString(), ClassForReadonlyInput(helper, expression).ToHtmlString()),	// error
					HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),		// label
					TextBoxForField(helper, expression, inpAttrs, controlIdPostfix), // textbox
					HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),	// info icon
					HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),		// more info
					ValidatorsForField(helper, expression, (object)null, null, controlIdPostfix),	// validators messages
					ToHtmlAttributes(wrapperAttributes));	// other attributes

			if (advancedSettingsSection != null) {
				return HtmlExtensions.RenderAdvancedSettingSection(helper, expression, advancedSettingsSection, sSection, ngIfAdvSectionCondition);
			}
			else {
				return new MvcHtmlString(sSection);
			}
		}


		/// <summary>
		/// Renders a wrapped textbox + info icon & info label + error messages, uses above methods
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public static MvcHtmlString RenderTextBoxSectionConditional<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, object inputAttributes = null, object wrapperAttributes = null, string controlIdPostfix = null, string ngIfAdvSectionCondition = null)
		{
			// Unlike RenderTextBoxSection, this method adds no advancedSettingsSection attribute
			// and always wraps the result in the conditional section.
			var inpAttrs = HtmlHelper.AnonymousObjectToHtmlAttributes(inputAttributes);

			var sSection = string.Format(@"<div {0} {6}>
				{1}
				{2}
				{3}
				{4}
				{5}
			</div>",
					AddClassToNgClass(ErrorClassExpressionForField(helper, expression, controlIdPostfix: controlIdPostfix).ToHtmlString(), ClassForReadonlyInput(helper, expression).ToHtmlString()),    // error
					HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),     // label
					TextBoxForField(helper, expression, inpAttrs, controlIdPostfix), // textbox
					HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),    // info icon
					HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),       // more info
					ValidatorsForField(helper, expression, (object)null, null, controlIdPostfix), // validators messages
					ToHtmlAttributes(wrapperAttributes));    // other attributes

			return HtmlExtensions.RenderAdvancedSettingSectionConditional(helper, expression, sSection, ngIfAdvSectionCondition);
		}

		/// <summary>
		/// Checkbox section
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="advancedSettingsSection">when not null, then an advanced setting icon is rendered</param>
		/// <returns></returns>
		public static MvcHtmlString RenderCheckBoxSection<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression, string advancedSettingsSection = null, string ngIfAdvSectionCondition = null, string controlIdPostfix = null) {
			// The checkbox gets no controlIdPostfix, while its label and info do receive it, so a
			// postfix here leaves the input id without it.
			var sSection = string.Format(@"<div>{0}
				<label>{1}{2}</label>
				{3}
		</div>",
					CheckBoxForField(helper, expression),
					HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
					HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),
					HtmlExtensions.InfoForField(helper, expression, controlIdPostfix));

			if (advancedSettingsSection != null) {
				return HtmlExtensions.RenderAdvancedSettingSection(helper, expression, advancedSettingsSection, sSection, ngIfAdvSectionCondition);
			}
			else {
				return new MvcHtmlString(sSection);
			}

		}


		/// <summary>
		/// Checkbox/toggle section
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="advancedSettingsSection">when not null, then an advanced setting icon is rendered</param>
		/// <returns></returns>
		public static MvcHtmlString RenderToggleSection<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression, string advancedSettingsSection = null, object inputAttributes = null, object wrapperAttributes = null, string ngIfAdvSectionCondition = null, string controlIdPostfix = null) {
			var inpAttrs = HtmlHelper.AnonymousObjectToHtmlAttributes(inputAttributes);
			inpAttrs.Add("advancedSettingsSection", advancedSettingsSection);	// data attribute for show/hide control ov other input

			// {= 'separator' =/} is literal text in the output. Its braces are doubled in the
			// format string so string.Format writes them as they stand.
			var sSection = string.Format(@"<div {4}>
				{0}
				{1}
				{2}{{= 'separator' =/}}
				{3}
			</div>",
				HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
				HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),
				ToggleForField(helper, expression, inpAttrs, null, controlIdPostfix),
				HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),
				ToHtmlAttributes(wrapperAttributes));

			if (advancedSettingsSection != null) {
				return HtmlExtensions.RenderAdvancedSettingSection(helper, expression, advancedSettingsSection, sSection, ngIfAdvSectionCondition);
			}
			else {
				return new MvcHtmlString(sSection);
			}
		}

		/// <summary>
		/// Checkbox/toggle section
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="advancedSettingsSection">when not null, then an advanced setting icon is rendered</param>
		/// <returns></returns>
		public static MvcHtmlString RenderToggleSectionWithWarning<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression, string advancedSettingsSection = null, object wrapperAttributes = null, string ngIfAdvSectionCondition = null, string controlIdPostfix = null) {
			var sSection = string.Format(@"<div {5}>
				{0}
				{1}
				{2}{{= 'separator' =/}}
				{3}
				{4}
			</div>",
				HtmlExtensions.LabelForField(helper, expression, controlIdPostfix),
				HtmlExtensions.InfoIconForField(helper, expression, controlIdPostfix),
				ToggleForField(helper, expression, new { advancedSettingsSection }, null, controlIdPostfix),
				HtmlExtensions.InfoForField(helper, expression, controlIdPostfix),
				HtmlExtensions.WarningLabelForField(helper, expression, controlIdPostfix),
				ToHtmlAttributes(wrapperAttributes));

			if (advancedSettingsSection != null) {
				return HtmlExtensions.RenderAdvancedSettingSection(helper, expression, advancedSettingsSection, sSection, ngIfAdvSectionCondition);
			}
			else {
				return new MvcHtmlString(sSection);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public static MvcHtmlString TextBoxForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string controlIdPostfix = null) {
			return TextBoxForField(helper, expression, null, null, controlIdPostfix);
		}

		/// <summary>
		/// for non-default form/model - bind to a named model and validate their model state 
		/// for default form/model - takes the first defined named form and/or first named model 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="model">name of the model in the form - when defined we are inside non-default controller/model, when null we are in default form/model</param>
		/// <param name="form"></param>
		/// <returns></returns>
		public static MvcHtmlString TextBoxForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string model, string form, string controlIdPostfix = null) {
			return TextBoxForField(helper, expression, null, null, model, form, controlIdPostfix);
		}

		/// <summary>
		/// for non-default form/model - bind to a named model and validate their model state 
		/// for default form/model - takes the first defined named form and/or first named model 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="inputAttributes"></param>
		/// <param name="errorAttributes"></param>
		/// <param name="model">name of the model in the form - when defined we are inside non-default controller/model, when null we are in default form/model</param>
		/// <param name="form"></param>
		/// <returns></returns>
		public static MvcHtmlString TextBoxForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, object inputAttributes, object errorAttributes, string model = null, string form = null, string controlIdPostfix = null) {
			var m = model ?? HtmlExtensions.GetDefaultModelName();	// takes name from hidden field if not given, no form dirty - when the model given
			var f = form ?? HtmlExtensions.GetDefaultFormName();	// takes name from hidden field if not given, no form dirty - when the model given

			return TextBoxForField(helper, expression, m, f, HtmlHelper.AnonymousObjectToHtmlAttributes(inputAttributes), HtmlHelper.AnonymousObjectToHtmlAttributes(errorAttributes), controlIdPostfix);
		}

		/// <summary>
		/// Assumes the control id as form.model_underscoreDelimitedPath
		/// for non-default form/model - bind to a named model and validate their model state 
		/// for default form/model - takes the first defined named form and/or first named model 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="inputAttributes"></param>
		/// <returns></returns>
		public static MvcHtmlString TextBoxForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> inputAttributes, string controlIdPostfix = null) {
			var m = HtmlExtensions.GetDefaultModelName();
			var f = HtmlExtensions.GetDefaultFormName();

			return TextBoxForField(helper, expression, m, f, inputAttributes, HtmlHelper.AnonymousObjectToHtmlAttributes(null), controlIdPostfix);
		}

		/// <summary>
		/// for non-default form/model - bind to a named model and validate their model state 
		/// for default form/model - takes the first defined named form and/or first named model 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="inputAttributes"></param>
		/// <param name="errorAttributes"></param>
		/// <param name="model">name of the model in the form - when defined we are inside non-default controller/model, when null we are in default form/model</param>
		/// <param name="form"></param>
		/// <returns></returns>
		public static MvcHtmlString TextBoxForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, string model, string form, IDictionary<string, object> inputAttributes, IDictionary<string, object> errorAttributes, string controlIdPostfix = null) {
			var propertyPath = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
			var modelId = string.Format("{0}.{1}", model, propertyPath);       // model id = underscoreDelimitedPath
			// For example, form "settingsForm", path "Source.Host" and postfix "2" give
			// "settingsForm.Source.Host2". ErrorClassExpressionForField and ValidatorsForField
			// must produce the same string so the error class and messages find this control.
			var controlId = string.Format("{0}.{1}", form, string.IsNullOrEmpty(controlIdPostfix) ? propertyPath : propertyPath + controlIdPostfix); // control id = defined or default form.underscoreDelimitedPath - making sure the control html id is a dotted notation (form.prop1.prop2). And the control id=name (control.js will take care of removal of dotted notation)

			var metadata = PoweredBy.Common.Helpers.GetExpressionsPropertyInfo(expression);

			// onto the passed attributes add the ng- validations and class CSS identifiers
			AddNgAttributes(inputAttributes, errorAttributes, modelId, metadata);

			// Each tuple's first item is an attribute string for the input, such as ng-pattern or
			// the hi-than and he-than pair, and its second item is the matching message span. Both
			// the textbox and ValidatorsForField build the same list, so the attributes and their
			// messages stay in step.
			var validationAttributes = CreateValidatorAttributes(metadata, controlId, errorAttributes);

			//--- attributes for input = inputAttributes + ng- validators from localization attribute ---
			var inpAttrs = HtmlExtensions.ToHtmlAttributes(inputAttributes).Union(validationAttributes.Select(x => x.Item1));

			var readonlyAttribute = PoweredBy.Common.Helpers.GetAttribute<ReadonlyAttribute>(metadata);
			StringBuilder ibuilder = new StringBuilder();
			var formatAttributes = string.Empty;

			// number input: add the input format of the property and the input type
			if(inputAttributes != null && inputAttributes.ContainsKey("input-type") && 
				String.Compare(inputAttributes["input-type"].ToString(), "number", StringComparison.OrdinalIgnoreCase) == 0)
			{
				var inputType = inputAttributes.ContainsKey("type") ? inputAttributes["type"].ToString() : "number";
				formatAttributes = string.Format(@"input-format=""{0}"" input-type=""{1}""", propertyPath, inputType);
			}

			//----------------------------
			var tbId = propertyPath;
			if (!String.IsNullOrEmpty(controlIdPostfix)) {
				tbId += controlIdPostfix;
			}
			// The readonly attribute's Value is written into the tag as raw markup, after the
			// other attributes.
			ibuilder.AppendFormat(@"<input id=""{0}"" {3} {1} {2}>", tbId, string.Join(" ", inpAttrs), readonlyAttribute != null ? readonlyAttribute.Value : string.Empty, formatAttributes);

			//------------------
			return new MvcHtmlString(ibuilder.ToString());
		}

		/// <summary>
		/// Adds all the localization validations - uses attributes from localization and adds messages as up defined key-field associative array
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public static MvcHtmlString ValidatorsForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, object errorAttributes = null, string form = null, string controlIdPostfix = null) {
			var f = form ?? HtmlExtensions.GetDefaultFormName();   // takes name from hidden field if not given, no form dirty - when the model given
			return ValidatorsForField(helper, expression, HtmlHelper.AnonymousObjectToHtmlAttributes(errorAttributes), f, controlIdPostfix);
		}

		/// <summary>
		/// Adds all the localization validations - uses attributes from localization and adds messages as up defined key-field associative array
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public static MvcHtmlString ValidatorsForDateRangeField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, Expression<Func<TModel, TValue>> expressionForSecondField, object errorAttributes = null, string form = null) {
			var f = form ?? HtmlExtensions.GetDefaultFormName();	// takes name from hidden field if not given, no form dirty - when the model given
			return ValidatorsForDateRangeField(helper, expression, expressionForSecondField, HtmlHelper.AnonymousObjectToHtmlAttributes(errorAttributes), f);
		}


		/// <summary>
		/// 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="errorAttributes"></param>
		/// <returns></returns>
		public static MvcHtmlString ValidatorsForField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> errorAttributes, string form, string controlIdPostfix) {
			var propertyPath = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
			var controlId = string.Format("{0}.{1}", form, string.IsNullOrEmpty(controlIdPostfix) ? propertyPath : propertyPath + controlIdPostfix); // control id = defined or default form.underscoreDelimitedPath - making sure the control html id is a dotted notation (form.prop1.prop2). And the control id=name (control.js will take care of removal of dotted notation)

			var validations = CreateValidatorAttributes(PoweredBy.Common.Helpers.GetExpressionsPropertyInfo(expression), controlId, errorAttributes);

			var sb = new StringBuilder();
			validations.ForEach((e) => sb.Append(e.Item2));
			return new MvcHtmlString(sb.ToString());
		}

		/// <summary>
		/// 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="errorAttributes"></param>
		/// <returns></returns>
		public static MvcHtmlString ValidatorsForDateRangeField<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression, Expression<Func<TModel, TValue>> expressionForSecondField, IDictionary<string, object> errorAttributes, string form) {
			var propertyPath = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
			var propertyPathForSecondField = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expressionForSecondField);

			var controlId = string.Format("{0}.{1}", form, propertyPath);	// ControlName.PropertyName
			var controlIdForSecondField = string.Format("{0}.{1}", form, propertyPathForSecondField);	// ControlName.PropertyName

			var validations = CreateValidatorAttributes(PoweredBy.Common.Helpers.GetExpressionsPropertyInfo(expression), controlId, errorAttributes, controlIdForSecondField);

			var sb = new StringBuilder();
			validations.ForEach(e => sb.Append(e.Item2));
			return new MvcHtmlString(sb.ToString());
		}

		public static MvcHtmlString ClassForReadonlyInput<TModel, TValue>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TValue>> expression) {
			var metadata = PoweredBy.Common.Helpers.GetExpressionsPropertyInfo(expression);
			return new MvcHtmlString((PoweredBy.Common.Helpers.GetAttribute<ReadonlyAttribute>(metadata) != null) ? "'readonly-input': true" : string.Empty);
		}

		/// <summary>
		/// Assumes the control id as form.model_underscoreDelimitedPath
		/// for non-default form/model - bind to a named model and validate their model state 
		/// for default form/model - takes the first defined named form and/or first named model 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public static MvcHtmlString CheckBoxForField<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression) {
			return CheckBoxForField(helper, expression, null, null);
		}

		/// <summary>
		/// for non-default form/model - bind to a named model and validate their model state 
		/// for default form/model - takes the first defined named form and/or first named model 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="htmlAttributes"></param>
		/// <param name="model">name of the model in the form - when defined we are inside non-default controller/model, when null we are in default form/model</param>
		/// <returns></returns>
		public static MvcHtmlString CheckBoxForField<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression, object htmlAttributes, string model = null) {
			var m = model ?? HtmlExtensions.GetDefaultModelName();	// takes name from hidden field if not given, no form dirty - when the model given
			var attrs = HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes);
			if (!attrs.ContainsKey("type")) {
				attrs.Add("type", "checkbox");
			}
			// The form is null, so the control id passed to the validators starts with an empty
			// prefix, as in ".Path". An empty error-attribute dictionary is passed so
			// AddNgAttributes has a mutable target.
			return TextBoxForField(helper, expression, m, null, attrs, new System.Collections.Generic.Dictionary<string, object>(), null);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public static MvcHtmlString ToggleForField<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression, string controlIdPostfix = null) {
			return ToggleForField<TModel>(helper, expression, null, null, controlIdPostfix);
		}

		/// <summary>
		/// for non-default form/model - bind to a named model and validate their model state
		/// for default form/model - takes the first defined named form and/or first named model
		/// </summary>
		/// <typeparam name="TModel"></typeparam>
		/// <param name="helper"></param>
		/// <param name="expression"></param>
		/// <param name="htmlAttributes"></param>
		/// <param name="model">name of the model in the form - when defined we are inside non-default controller/model, when null we are in default form/model</param>
		/// <returns></returns>
		public static MvcHtmlString ToggleForField<TModel>(this HtmlHelper<TModel> helper, Expression<Func<TModel, bool>> expression, object htmlAttributes, string model = null, string controlIdPostfix = null) {
			var m = model ?? HtmlExtensions.GetDefaultModelName();	// takes name from hidden field if not given, no form dirty - when the model given
			var attrs = HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes);
			if (!attrs.ContainsKey("type")) {
				attrs.Add("type", "checkbox");
			}
			var checkbox = TextBoxForField(helper, expression, m, null, attrs, new System.Collections.Generic.Dictionary<string, object>(), controlIdPostfix);
			string propertyPath = PoweredBy.Common.Helpers.GetExpressionsPropertyPath(expression);
			if (!string.IsNullOrEmpty(controlIdPostfix)) {
				propertyPath += controlIdPostfix;
			}
			// This empty label points at the checkbox id and is placed right after it, which is
			// commonly used to draw a styled toggle. Its for value must match the id built in
			// TextBoxForField.
			var label = "<label for=\"" + propertyPath + "\"></label>";
			return new MvcHtmlString(checkbox.ToString() + label);
		}

		#region Private

		/// <summary>
		/// Adds ng- attributes: model binding, class for for error, adds validators error class
		/// </summary>
		/// <param name="inputAttributes"></param>
		/// <param name="errorAttributes"></param>
		/// <param name="modelId">full path to the property in the model, space delimited will become dotted notation, so ng- can bind and use angular forms, mandatory</param>
		/// <param name="metadata"></param>
		private static void AddNgAttributes(IDictionary<string, object> inputAttributes, IDictionary<string, object> errorAttributes, string modelId, PropertyInfo metadata) {
			if (!inputAttributes.ContainsKey("ng-model-options"))
			{
				// Model updates are delayed 500 ms while typing and applied at once on blur.
				// allowInvalid keeps invalid text in the model rather than clearing it.
				inputAttributes.Add("ng-model-options", "{ allowInvalid: true, updateOn : 'default blur', debounce: { 'default': 500, 'blur': 0 } }");
			}

			// model binding ng-model takes the defined model and the property (space delimited path) or the name from the actual control - currently the whole name "form.model.prop1" 
			if (!inputAttributes.ContainsKey("data-ng-model") && !inputAttributes.ContainsKey("ng-model")) {
				inputAttributes.Add("ng-model", modelId);
			}

			if (!inputAttributes.ContainsKey("input-type")) {
				string inputType;
				// The input type comes from the CLR property type: bool gives checkbox, numeric
				// types give number (plus integer-only when marked), and anything else gives text.
				// Values the caller supplies take precedence.
				if (metadata.PropertyType == typeof(bool)) {
					inputType = "checkbox";
				}
				else if (HtmlExtensions.IsNumeric(metadata.PropertyType)) {
					inputType = "number";
					if (HasAttribute<IntegerOnlyAttribute>(metadata)) {
						inputAttributes.Add("integer-only", "integer-only");
					}
				}
				else {
					inputType = "text";
				}
				inputAttributes.Add("input-type", inputType);
			}

			//--- attributes for validators - CSS class name of the field ---
			if (!errorAttributes.ContainsKey("ng-class")) {
				// {0} is written literally and is never formatted with a model name.
				errorAttributes.Add("ng-class", "'validator-danger' : ($root.{0}.ModelState && $root.{0}.ModelState.CreateError.IsValid === false)");
			}

		}

		/// <summary>
		/// Creates ng- validators attributes html5 defined - takes tuples of key/value for the attribute, returns attributesand a list of validation messages
		/// </summary>
		/// <param name="metadata"></param>
		/// <param name="form"></param>
		/// <param name="errorAttributes"></param>
		/// <returns>returns attributesand a list of validation messages</returns>
		private static List<Tuple<string, string>> CreateValidatorAttributes(PropertyInfo metadata, string form, IDictionary<string, object> errorAttributes, string expressionForSecondField = null) {
			var validations = new List<Tuple<string, string>>();

			// Every bound property must carry a LocalizationAttribute, because lAttr is
			// dereferenced without a null check.
			LocalizationAttribute lAttr = PoweredBy.Common.Helpers.GetAttribute<LocalizationAttribute>(metadata);

			string errClassAttrs = HtmlExtensions.ToHtmlAttributesString(errorAttributes);

			// required - it is in all cases, names define no numbers etc.
			CreateRequiredAttribute(metadata, validations, lAttr.DisplayName, form, errClassAttrs);

			CreateRegularExpressionAttribute(metadata, validations, lAttr.DisplayName, form, errClassAttrs);

			// special message format - regexcustom because the message format 2 parameters
			CreateRangeAttribute(metadata, validations, lAttr.DisplayName, form, errClassAttrs);

			CreateDateRangeAttribute(metadata, validations, lAttr.DisplayName, form, expressionForSecondField, errClassAttrs);

			return validations;
		}

		private static void CreateRequiredAttribute(PropertyInfo metadata, List<Tuple<string, string>> validations, string name, string form, string errClassAttrs) {
			// the required validator is not rendered for booleans
			var requiredAttribute = PoweredBy.Common.Helpers.GetAttribute<LocalizedRequiredAttribute>(metadata);
			// Booleans are skipped because an unchecked checkbox would always fail a required
			// check.
			if (requiredAttribute != null && metadata.PropertyType != typeof(bool)) {
				string required = string.Format(@"<span {2}
						ng-show=""{0}.$error.required"" 
						role=""alert"">
						{1}</span>", form, requiredAttribute.FormatErrorMessage(name), errClassAttrs);
				validations.Add(new Tuple<string, string>("required", required));
			}
		}

		private static void CreateDateRangeAttribute(PropertyInfo metadata, List<Tuple<string, string>> validations, string name, string form, string expressionForSecondField, string errClassAttrs) {
			var attr = PoweredBy.Common.Helpers.GetAttribute<LocalizedDateRangeAttribute>(metadata);
			if (attr != null) {

				string daterange = string.Format(@"<span {2} ng-show=""
					{0}.$error.daterangeendless == null ||
					(({0}.$error.daterangeendless != null && {0}.$error.daterangeendless) || 
					({0}.$error.daterangeendless != null && !{0}.$error.daterangeendless && {0}.$error.dateRangeAbove == true) || 
					({0}.$error.daterangeendless != null && !{0}.$error.daterangeendless && {0}.$error.dateRangeAbove == false && {0}.$error.dateRangeBelow == true))"">{1} {3}</span>"
				, form, string.Format(attr.LocalizedErrorMessage, name), errClassAttrs, expressionForSecondField);
				
				validations.Add(new Tuple<string, string>("daterange", daterange));
			}
		}


		private static void CreateRegularExpressionAttribute(PropertyInfo metadata, List<Tuple<string, string>> validations, string name, string form, string errClassAttrs) {
			var attr = PoweredBy.Common.Helpers.GetAttribute<LocalizedRegularExpressionAttribute>(metadata);
			if (attr != null) {
				string nepatternkey = string.Format(@"ng-pattern=""{0}""", attr.Pattern);
				string nepattern = string.Format(@"<span {2} ng-show=""!f.{0}.$error.Required && f.{0}.$error.Pattern != null && f.{0}.$error.Pattern"" role=""alert"">{1}</span>", form, attr.FormatErrorMessage(name), errClassAttrs);
				validations.Add(new Tuple<string, string>(nepatternkey, nepattern));
			}
		}

		private static void CreateRangeAttribute(PropertyInfo metadata, List<Tuple<string, string>> validations, string name, string form, string errClassAttrs) {
			var attr = PoweredBy.Common.Helpers.GetAttribute<LocalizedRangeAttribute>(metadata);
			if (attr != null) {
				// range cannot be higher or lesser
				string hi = string.Format("hi-than={0}", attr.Minimum);
				string he = string.Format("he-than={0}", attr.Maximum);
				string range = string.Format(@"<span {2} ng-show=""f.{0}.$error.le === false || f.{0}.$error.he === false"" role=""alert"">{1}</span>", form, string.Format(attr.LocalizedErrorMessage, name, attr.Minimum, attr.Maximum), errClassAttrs);
				validations.Add(new Tuple<string, string>(string.Format("{0} {1}", hi, he), range));
			}
		}

		/// <summary>
		/// Adds an entry to the object of an ng-class="{...}" attribute
		/// </summary>
		private static string AddClassToNgClass(string ngClassAttribute, string classEntry) {
			if (string.IsNullOrEmpty(classEntry)) return ngClassAttribute;
			var end = ngClassAttribute.LastIndexOf("}\"", StringComparison.Ordinal);
			return end < 0 ? ngClassAttribute : ngClassAttribute.Insert(end, ", " + classEntry);
		}

		/// <summary>
		/// Checks for given attribute
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="metadata"></param>
		/// <returns></returns>
		private static bool HasAttribute<T>(PropertyInfo metadata) where T : Attribute
		{
			return PoweredBy.Common.Helpers.GetAttribute<T>(metadata) != null;
		}

		/// <summary>
		/// Transforms an anonymous object to additional attributes html
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		private static string ToHtmlAttributes(object o) {
			if (o == null) return string.Empty;
			var objects = HtmlHelper.AnonymousObjectToHtmlAttributes(o);
			// Values are not HTML-encoded, so callers must pass attribute values that are already
			// safe to place in a double-quoted attribute.
			return string.Join(" ", objects.Select(t => string.Format("{0}=\"{1}\"", t.Key, t.Value)));
		}

		#endregion Private
	}
}
