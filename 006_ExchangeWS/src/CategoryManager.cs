/*
 * Keeps the mailbox's master category list in step with categories from the migration source. The
 * list is stored as the "CategoryList" user configuration on the calendar folder. Initialize must
 * run first: it fetches that folder, loads the list (creating a default one when the server
 * reports it missing) and fills a name-keyed cache. GetOrCreateCategory answers from the cache, or
 * adds a new category to the in-memory list, writes the whole list back as base64 XML and caches
 * it.
 */
using System;
using mireza.Migration.ExchangeWS.Categories;
using mireza.Migration.ExchangeWS;
using mireza.Migration.Core;
using NLog;
using Independentsoft.Exchange;
using System.Collections.Concurrent;
using mireza.Common;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

sealed class CategoryManager
{
    static readonly Logger logger = LogManager.GetLogger("CategoriesHandler");

    /// <summary>
    /// Parsed master category list. It stays null when loading failed, and then no new categories
    /// can be created.
    /// </summary>
    MasterCategoryList master;
    Folder categoryStoreFolder;
    readonly ExchangeService _service;
    readonly string importName;
    /// <summary>
    /// Maps category name to category and is filled on load and on each creation. GetCategoryCache
    /// hands out this same instance, so callers see it and can change it.
    /// </summary>
    ConcurrentDictionary<string, Category> categoryCache = new ConcurrentDictionary<string, Category>();

    public CategoryManager(ExchangeService service, mireza.Migration.Core.UserConfiguration userConfig)
    {
        _service = service;
        importName = userConfig.ImportName;
    }

    public ConcurrentDictionary<string, Category> GetCategoryCache()
    {
        return categoryCache;
    }

    public void Initialize()
    {
        logger.Debug("Getting Teams category folder");
        // The calendar folder's id anchors every CategoryList read, create and update below.
        categoryStoreFolder = _service.GetFolder(StandardFolder.Calendar, new FolderShape(PropertyPathCatalog.GetFolderDefaultPaths()));
        LoadCategories();
    }
    void LoadCategories()
    {
        if (categoryStoreFolder != null)
        {
            logger.Debug("Getting MasterCategoryList from categoryStoreFolder");
            try
            {
                GetUserConfigurationResponse response = _service.Service.GetUserConfiguration(new UserConfigurationName("CategoryList", categoryStoreFolder.FolderId), UserConfigurationProperty.XmlData);
                // Only a missing list leads to creating a default one; any other non-success code
                // falls through to the warning below.
                if (response.ResponseCode == ResponseCode.ErrorItemNotFound)
                {
                    logger.Debug($"Could not get CategoryList and error code was {response.ResponseCode}. Let's try to create a new CategoryList using default");
                    //The category list was not found, so we create a default one.
                    MasterCategoryList categoryList = MasterCategoryList.Default();

                    UserConfiguration userConfiguration = new UserConfiguration(new UserConfigurationName("CategoryList", categoryStoreFolder.FolderId));
                    userConfiguration.XmlData = categoryList.GetBase64();

                    try
                    {
                        logger.Debug("Trying to create CategoryList");
                        // If creation or the read-back fails, the method returns with master still
                        // null.
                        _service.Service.CreateUserConfiguration(userConfiguration);

                        logger.Debug("Created new CategoryList. Let's try to get again to validate");
                        // This read-back asks for XmlData; the load below depends on the
                        // response carrying it.
                        response = _service.Service.GetUserConfiguration(new UserConfigurationName("CategoryList", categoryStoreFolder.FolderId), UserConfigurationProperty.XmlData);
                        if (response.ResponseCode == ResponseCode.ErrorItemNotFound)
                        {
                            logger.Warn($"Could not get CategoryList again and error code was {response.ResponseCode}. ");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "Tried to create a new CategoryList and failed: " + ex.Message);
                        return;
                    }
                }

                // Also reached after a successful create and read-back, so a fresh default list is
                // loaded the same way.
                if (response.ResponseCode == ResponseCode.NoError)
                {
                    logger.Debug("Loading CategoryList");
                    if (response.UserConfiguration != null)
                    {
                        logger.Debug($"xmldata is: {response.UserConfiguration.XmlData}");
                    }
                    master = MasterCategoryList.LoadFromBase64(response.UserConfiguration.XmlData);
                    foreach (Category cat in master.Categories)
                    {
                        // Indexer assignment means a name repeated in the list keeps its last
                        // entry instead of throwing.
                        GetCategoryCache()[cat.Name] = cat;
                    }
                }
                else
                {
                    logger.Warn($"Could not get CategoryList and error code was {response.ResponseCode}");
                }


            }
            catch (Exception ex)
            {
                // Any failure during loading leaves master null, which disables category creation
                // in GetOrCreateCategory.
                master = null; ;
                logger.Warn(ex, "Tried to load GetMasterCategoryList failed: " + ex.Message);
            }
        }
        else
        {
            logger.Warn("categoryStoreFolder is null. Cannot load master category list.");
        }
    }
    public Category GetOrCreateCategory(ColoredCategory teamCategory)
    {
        // Both the lookup and any new category use the sanitized name, not the raw source name.
        string safeName = teamCategory.Name.GetValidExchangeCategory();

        if (GetCategoryCache().ContainsKey(safeName))
        {
            return GetCategoryCache()[safeName];
        }
        else if (categoryStoreFolder != null && master != null)
        {
            logger.Debug($"Category {safeName} not found as a valid Exchange category. Creating ...");
            // Source color indexes 1 to 25 are used as given. Anything else falls back to the
            // name's hash: masking with 24 keeps 0, 8, 16 or 24, and adding one gives color 1, 9,
            // 17 or 25.
            Category exCat = MasterCategoryList.GetCategory((CategoryColor)Enum.ToObject(typeof(CategoryColor), teamCategory.ColorIndex > 0 && teamCategory.ColorIndex < 26 ? teamCategory.ColorIndex : (teamCategory.Name.GetHashCode() & 24)+1), safeName, false);

            // When the list already holds an equal category, nothing is saved or cached and the
            // method returns null.
            if (!master.Categories.Contains(exCat))
            {
                logger.Debug("Category doesnt exist, adding to MasterCategoryList");
                master.Categories.Add(exCat);
                UserConfiguration userConfiguration = new UserConfiguration(new UserConfigurationName("CategoryList", categoryStoreFolder.FolderId))
                { XmlData = master.GetBase64() };

                try
                {
                    logger.Debug("Saving CategoryList ...");
                    _service.Service.UpdateUserConfiguration(userConfiguration);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Tried to update CategoryList and failed. " + ex.Message);
                }

                // The category is cached and returned even if the save failed, so it may exist
                // only in memory.
                GetCategoryCache()[exCat.Name] = exCat;
                return exCat;
            }
        }

        // Reached when the folder or the list never loaded.
        return null;
    }
}
