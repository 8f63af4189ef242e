/*
 * Keeps a local cache of the mailbox's master category list, read from the "CategoryList" user
 * configuration stored on the Calendar folder, and adds missing categories on demand. Initialize
 * must run first: it fetches the Calendar folder and loads the list, creating a default list on
 * the server when none exists. GetOrCreateCategory answers from the cache or builds a new
 * category, appends it to the list, writes the whole list back and caches it.
 */
using System;
using System.Collections.Concurrent;
using NLog;
using Independentsoft.Exchange;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.Categories;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

internal sealed class CategoryManager
{
    /// <summary>
    /// Null until a load succeeds, and reset to null if loading throws; while null,
    /// GetOrCreateCategory creates nothing.
    /// </summary>
    private MasterCategoryList masterCategoryList;
    private Folder categoryFolder;
    private readonly ExchangeService service;
    private readonly string userId;

    public CategoryManager(ExchangeService service, mireza.Migration.Core.UserConfiguration config)
    {
        this.service = service;
        this.userId = config.ImportName;
    }

    private static readonly Logger logger = LogManager.GetLogger(nameof(CategoryManager));

    /// <summary>
    /// Keyed by category name; an entry with a name already present replaces the earlier one.
    /// </summary>
    private ConcurrentDictionary<string, Category> _categories = new ConcurrentDictionary<string, Category>();

    public ConcurrentDictionary<string, Category> GetCategories()
    {
        return _categories;
    }

    private void SetCategories(ConcurrentDictionary<string, Category> value)
    {
        _categories = value;
    }

    public void Initialize()
    {
        logger.Debug("CategoryConfiguration.Load()");
        // The Calendar folder's id anchors the "CategoryList" configuration for reading and
        // writing.
        this.categoryFolder = this.service.GetFolder(StandardFolder.Calendar, new FolderShape(PropertyPathSets.GetFolderProperties()));
        this.LoadCategories();
    }

    private void LoadCategories()
    {
        if (this.categoryFolder != null)
        {
            logger.Debug("GetCategories");
            try
            {
                GetUserConfigurationResponse response = this.service.Service.GetUserConfiguration(new UserConfigurationName("CategoryList", this.categoryFolder.FolderId), UserConfigurationProperty.All);

                // When no list exists, a default list is written and read back; if it is still
                // missing or creation throws, loading stops with an empty cache and no master
                // list.
                if (response.ResponseCode == ResponseCode.ItemNotFound)
                {
                    logger.Debug("response code: {0}", response.ResponseCode);

                    MasterCategoryList list = MasterCategoryList.Default();

                    UserConfiguration userConfiguration = new UserConfiguration(new UserConfigurationName("CategoryList", this.categoryFolder.FolderId));
                    userConfiguration.XmlData = list.GetBase64();
                    try
                    {
                        logger.Debug("CreateUserConfiguration start");
                        this.service.Service.CreateUserConfiguration(userConfiguration);
                        logger.Debug("CreateUserConfiguration end");

                        response = this.service.Service.GetUserConfiguration(new UserConfigurationName("CategoryList", this.categoryFolder.FolderId), UserConfigurationProperty.All);
                        if (response.ResponseCode == ResponseCode.ItemNotFound)
                        {
                            logger.Warn("response code: {0}", response.ResponseCode);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "GetCategories failed: {0}", ex.Message);
                        return;
                    }
                }

                if (response.ResponseCode == ResponseCode.NoError)
                {
                    logger.Debug("NoError");
                    if (response.UserConfiguration != null)
                    {
                        logger.Debug("Response.UserConfiguration.XmlData: {0}", response.UserConfiguration.XmlData);
                    }

                    // The base64 XmlData is decoded into the master list, and each category is
                    // indexed by its name.
                    this.masterCategoryList = MasterCategoryList.LoadFromBase64(response.UserConfiguration.XmlData);

                    foreach (Category cat in this.masterCategoryList.Categories)
                    {
                        this.GetCategories()[cat.Name] = cat;
                    }
                }
                else
                {
                    logger.Warn("response code: {0}", response.ResponseCode);
                }
            }
            catch (Exception ex)
            {
                // Categories cached before the failure stay in the dictionary.
                this.masterCategoryList = null;
                logger.Warn(ex, "GetMasterCateogries failed: {0}", ex.Message);
            }
        }
        else
        {
            logger.Warn("this.categoryFolder == null");
        }
    }

    public Category GetOrCreateCategory(ColoredCategory cat)
    {

        // The name is normalized first, so lookup, creation and caching all use the same key.
        string name = StringUtil.GetValidExchangeCategory(cat.Name);
        // see if this.categories has the category name.
        if (GetCategories().ContainsKey(name))
        {
            return GetCategories()[name];
        }

        // default, if not found, we will create the category and return it.
        if (this.categoryFolder != null && this.masterCategoryList != null)
        {
            logger.Debug("GetCategory: {0}", name);
            // ColorIndex 1 to 25 is used as given. Otherwise the colour comes from the name's
            // hash: masking with 0x18 keeps bits 3 and 4, giving 0, 8, 16 or 24, plus 1. Example:
            // a hash ending in 0x1F gives 24, so colour 25.
            Category c = MasterCategoryList.GetCategory(
                (CategoryColor)Enum.ToObject(typeof(CategoryColor),
                (cat.ColorIndex > 0 && cat.ColorIndex <= 25)
                    ? cat.ColorIndex
                    : (cat.Name.GetHashCode() & 0x18) + 1),
                name, false);
            // The whole list is rewritten for each new category. A failed update is only logged;
            // the category is still cached and returned. Null is returned when not initialized or
            // when the list already holds an equal category.
            if (!this.masterCategoryList.Categories.Contains(c))
            {
                logger.Debug("GetCategory: add category");
                this.masterCategoryList.Categories.Add(c);
                UserConfiguration userConfiguration = new UserConfiguration(new UserConfigurationName("CategoryList", this.categoryFolder.FolderId))
                {
                    XmlData = this.masterCategoryList.GetBase64()
                };
                try
                {
                    logger.Debug("UpdateUserConfiguration");
                    this.service.Service.UpdateUserConfiguration(userConfiguration);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "UpdateUserConfiguration failed: {0}", ex.Message);
                }
                GetCategories()[c.Name] = c;
                return c;
            }
        }

        return null;
    }
}
