/*
 * Razor HTML helpers that render an inline editor for one model property. The markup holds a
 * destination display, a read-only display, a server-rendered control and a Knockout-bound editor
 * that is visible while isEditing is true. The platform a field belongs to is found by looking up
 * the model type's full name in two fixed maps: one for export (source) models and one for import
 * (destination) models. That lookup also picks the client-side model name and form name that the
 * markup binds to. Each public helper builds a PlatformSettings through BuildPlatformFieldModel,
 * renders its own control and editor template, and passes both to BuildInlineEdit to wrap.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.Common;
using PoweredBy.Domain;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.ConfigurationModels;


namespace PoweredBy.Web.Helpers
{
    public static class SummaryExtensions
    {
        /// <summary>
        /// Keys are full type names held as strings, so renaming or moving a model class drops it
        /// from the map, and its fields then get a null platform.
        /// </summary>
        private static readonly Dictionary<string, SourcePlatform> _exportSourcePlatforms;
        private static readonly Dictionary<string, DestinationPlatform> _importDestinationPlatforms;

        static SummaryExtensions()
        {
            _exportSourcePlatforms = new Dictionary<string, SourcePlatform>
            {
                { "PoweredBy.Domain.ConfigurationModels.GoogleAppsExportModel", SourcePlatform.GoogleApps },
                { "PoweredBy.Domain.ConfigurationModels.ExchangeExportNewModel", SourcePlatform.Exchange },
                { "PoweredBy.Domain.ConfigurationModels.FileSystemExportModel", SourcePlatform.FileSystem },
                { "PoweredBy.Domain.ConfigurationModels.ImapExportModel", SourcePlatform.Imap },
                { "PoweredBy.Domain.ConfigurationModels.OracleCommunicationsExportModel", SourcePlatform.OracleCommunications },
                { "PoweredBy.Domain.ConfigurationModels.OfficeExportModel", SourcePlatform.Office },
                { "PoweredBy.Domain.ConfigurationModels.ScalixSettingsExportAdvancedModel", SourcePlatform.Scalix },
                { "PoweredBy.Domain.ConfigurationModels.ZimbraSettingsExportModel", SourcePlatform.Zimbra },
                { "PoweredBy.Domain.ConfigurationModels.Office365OnlineArchiveExportSettingsModel", SourcePlatform.Office365OnlineArchive },
                { "PoweredBy.Domain.ConfigurationModels.HostedExchangeExportModel", SourcePlatform.HostedExchange },
                { "PoweredBy.Domain.ConfigurationModels.DropBoxExportSettingsModel", SourcePlatform.Dropbox },
                { "PoweredBy.Domain.ConfigurationModels.GoogleCloudStorageExportModel", SourcePlatform.GoogleCloudStorage },
                { "PoweredBy.Domain.ConfigurationModels.GoogleVaultSettingsExportModel", SourcePlatform.GoogleVault },
                { "PoweredBy.Domain.ConfigurationModels.AzureStorageExportModel", SourcePlatform.AzureStorage },
                { "PoweredBy.Domain.ConfigurationModels.GoogleTakeoutExportModel", SourcePlatform.GoogleTakeout },
                { "PoweredBy.Domain.ConfigurationModels.AmazonStorageExportModel", SourcePlatform.AmazonStorage },
            };

            _importDestinationPlatforms =
                new Dictionary<string, DestinationPlatform>
                    {
                        { "PoweredBy.Domain.ConfigurationModels.ExchangeImportModel", DestinationPlatform.Exchange },
                        { "PoweredBy.Domain.ConfigurationModels.GoogleAppsImportModel", DestinationPlatform.GoogleApps },
                        { "PoweredBy.Domain.ConfigurationModels.GoogleVaultImportModel", DestinationPlatform.GoogleVault },
                        { "PoweredBy.Domain.ConfigurationModels.GoogleCloudStorageImportModel", DestinationPlatform.GoogleCloudStorage },
                        { "PoweredBy.Domain.ConfigurationModels.OfficeImportModel", DestinationPlatform.Office },
                        { "PoweredBy.Domain.ConfigurationModels.Office365OnlineArchiveImportSettingsModel", DestinationPlatform.Office365OnlineArchive },
                        { "PoweredBy.Domain.ConfigurationModels.AzureStorageImportModel", DestinationPlatform.AzureStorage },
                        { "PoweredBy.Domain.ConfigurationModels.AmazonStorageImportModel", DestinationPlatform.AmazonStorage },
                    };
        }
        /// <summary>
        /// The text box is bound to the destination location and output name. The editor input
        /// takes the destination location as a CSS class and binds its value to the property path.
        /// </summary>
        public static MvcHtmlString InlineTextEditForField<TModel, TValue>(
            this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression, 
            string model = null,
            string form = null, 
            object attributes = null)
        {
            var conf = BuildPlatformFieldModel(expression, model);
            var edit = helper.TextBoxForField(expression, new CategoryWrapper<string>(string.Empty), null, conf.GetDestinationLocation(), conf.GetOutputName(), null);
            // Doubled braces emit literal braces for the Knockout event binding. The input is
            // disabled while isDestination() is true and commits changes through UpdateValue and
            // OnKeypress.
            var editTemplate = string.Format(@"<input type='text' class='wr-txt-bx wr-inline-edit-editor {0} widthmaxfull'
                                    data-bind='value:{1}, enable: isDestination() == false, event:{{change:UpdateValue,keypress:function (d,e) {{OnKeypress(d,e,updateTrigger());}}}},
                                 visible: isEditing' />", conf.GetDestinationLocation(), conf.GetSourceLocation());
            return BuildInlineEdit(edit, editTemplate, conf);
        }

        /// <summary>
        /// The struct constraint admits enum types. The select's options and its value binding both
        /// point at the same property path.
        /// </summary>
        public static MvcHtmlString InlineDropDownEditForField<TModel, TValue>(
            this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TValue>> expression,
            string model=null) where TValue : struct
        {
            var field = BuildPlatformFieldModel(expression, model);
            
            var editTemplate = new StringBuilder();
            editTemplate.AppendFormat(@"<select class='wr-drdn-list wr-inline-edit-editor {0}' 
               data-bind='options:{1},optionsText:""text"",optionsValue:""value"",value:{1},visible:isEditing' >", field.GetDestinationLocation(), field.GetSourceLocation());
            // One option per enum entry is written on the server, so the editor lists the same
            // choices as the drop-down rendered below it.
            foreach (var item in DropDownExtensions.GetEnumListForEnum<TValue>())
            {
                editTemplate.AppendFormat(
                    @"<option value='{0}'>{1}</option>", item.Value, item.Text);
            }
            editTemplate.AppendFormat(@"</select>");

            var edit = DropDownExtensions.DropDownListForField(helper, expression, new CategoryWrapper<string>(string.Empty), model, null);
            
            return BuildInlineEdit(edit, editTemplate.ToString(), field);
        }

        public static MvcHtmlString InlineDateEditForField<TModel, TValue>(
            this HtmlHelper<TModel> helper, 
            Expression<Func<TModel, TValue>> expression,
            string model, 
            object attributes = null)
        {
            var conf = BuildPlatformFieldModel(expression, model);
            // The display is an empty span whose id is the destination location and whose class is
            // the property path.
            var edit = new MvcHtmlString(string.Format("<span id='{0}' class='{1}'></span>", conf.GetDestinationLocation(), conf.GetSourceLocation()));
            // The picker input's id is the destination location with the suffix _Picker, and its
            // value binds to the property path with date-picker bindings.
            var editTemplate = string.Format(@"<input type='text' id='{0}_Picker' class='wr-inline-edit-editor wr-date-picker-input {1}'
                                               data-bind='value:{1},pickdate:true, colorinput:true, event:{{ change: UpdateValue}},visible: isEditing' />", conf.GetDestinationLocation(), conf.GetSourceLocation());
            return BuildInlineEdit(edit, editTemplate, conf);
        }

        /// <summary>
        /// Output order: a div shown when isDestination is true, holding the destination location
        /// and platform data attributes; then a div with the property path as id, shown when
        /// neither editing nor destination; then the control; then the editor template.
        /// </summary>
        private static MvcHtmlString BuildInlineEdit(MvcHtmlString edit, string template, PlatformSettings field)
        {
            // A missing platform is written as the literal text undefined. For an Exchange export
            // model, data-source holds SourcePlatform.Exchange as a number and data-destination
            // holds undefined.
            Func<int?, string> func = (port) => port == null ? "undefined" : port.ToString();
            var dropdown = new StringBuilder();
            dropdown.AppendFormat("<div data-bind='visible: isDestination' data-source='{4}' data-destination='{5}'>{0}</div><div data-bind='visible: isEditing() == false && isDestination() == false' id='{1}'></div>{2}{3}",
                            field.GetDestinationLocation(),
                            field.GetSourceLocation(),
                            edit,
                            template,
                            func((int?)field.GetSourcePlatform()),
                            func((int?)field.GetDestinationPlatform()));
            return new MvcHtmlString(dropdown.ToString());
        }

        /// <summary>
        /// Resolves both platforms from TModel and takes the property path from the expression. It
        /// then picks the client model name and form name, with explicit arguments winning.
        /// </summary>
        private static PlatformSettings BuildPlatformFieldModel<TModel,TValue>(Expression<Func<TModel, TValue>> expression, string model = null, string form = null)
        {
            var field = new PlatformSettings();
            field.SetSourcePlatform(GetSourcePlatform<TModel>());
            field.SetDestinationPlatform(GetDestinationPlatform<TModel>());
            field.SetSourceLocation(PoweredBy.Common.Helpers.GetExpressionsPropertyPath<TModel, TValue>(expression));
            
            // Precedence: the model argument first; otherwise exportSettingsModel for an export
            // type; otherwise importSettingsModel for an import type; otherwise the default model
            // name. No key appears in both maps, so at most one branch matches.
            field.SetDestinationLocation(model ?? (field.GetSourcePlatform().HasValue ? "exportSettingsModel" : field.GetDestinationPlatform().HasValue ? "importSettingsModel" : HtmlExtensions.GetDefaultModelName()));
            // The form name follows the same order as the model name, but ends in null when the
            // type is in neither map.
            field.SetOutputName(form ?? (field.GetSourcePlatform().HasValue ? "formPlatformExportSettings" : field.GetDestinationPlatform().HasValue ? "formPlatformImportSettings" : null));
            return field;
        }

        public static SourcePlatform? GetSourcePlatform<TModel>()
        {
            string name = typeof(TModel).FullName;

            // Returns null for any model type whose full name is not listed, including import
            // models.
            return _exportSourcePlatforms.ContainsKey(name) ? _exportSourcePlatforms[name] : (SourcePlatform?)null;
        }

        public static DestinationPlatform? GetDestinationPlatform<TModel>()
        {

            string name = typeof(TModel).FullName;

            // Like the source lookup, this gives null for any type missing from the import map.
            return _importDestinationPlatforms.ContainsKey(name) ? _importDestinationPlatforms[name] : (DestinationPlatform?)null;
        }     
    }
}
