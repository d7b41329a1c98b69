/*
 * Runs as a Quartz job that keeps the local category and product tables in step with a remote API
 * in both directions. Each run first pushes rows flagged NeedSync in batches and clears the flag
 * on those the server confirms. It then pulls the server's categories, products and product change
 * requests and applies them in three separate transactions on one context. A probe of the
 * configured API URL gates each direction. Failures inside a step are logged and rolled back
 * without stopping later steps, but an exception escaping PutProducts skips GetProducts for that
 * run.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Models;
using SelraNor.Models.ApiModels;
using SelraNor.Services.Impl;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SelraNor.Helpers
{
    /// <summary>
    /// The class has no fields, so each method builds its own ApiService and DBContext and nothing
    /// is shared between runs.
    /// </summary>
    public class SyncProductToServer : IJob
    {
        /// <summary>
        /// The order matters: GetProducts sets NeedSync to false on every row it updates from the
        /// server, so pushing first sends pending local edits before the pull can clear their flag.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                await PutProducts();
                await GetProducts();
            }
            catch (Exception ex)
            {
                // Any exception that reaches here ends the run, including one thrown by
                // PutProducts, in which case GetProducts is not called. The message is logged and
                // not rethrown, so the scheduler sees a normal finish.
                LogHelper.API_Exception("SyncProductScheduler: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Probes reachability by opening a read stream on the configured API URL. Any exception,
        /// such as a name lookup failure, a timeout or an HTTP error status, makes it return false.
        /// A true result only shows that the URL answered, not that later API calls will succeed.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                string url = Data.Config.GetString("API", "Url");
                using (WebClient webClient = new WebClient())
                {
                    using (Stream stream = webClient.OpenRead(url))
                    {
                        // Only opening the stream matters here; nothing is read from the response
                        // body.
                        stream.Close();
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Categories go first because every product resolves its local CategoryId through a
        /// category looked up by GlobalId. Plain products go before products with ingredients
        /// because ingredient references are rewritten to local product ids, which must already
        /// exist in the database.
        /// </summary>
        public async Task GetProducts()
        {
            LogHelper.API_WriteLine("GetProducts: Attempt to connect to API server.");
            // Checked again here so each direction stops and logs on its own when the server
            // cannot be reached.
            if (SyncProductToServer.CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("GetProducts: Getting new data.");
                ApiService api = new ApiService();
                // A null result ends the method after a log entry. A non-null result may still
                // carry null lists, and each step checks its own list.
                ApiFetchProductData fetchData = await api.FetchProduct();
                if (fetchData != null)
                {
                    LogHelper.API_WriteLine("GetProducts: New data found, start processing data.");
                    // One context serves all three steps, so anything still tracked after a failed
                    // step would be picked up by later SaveChangesAsync calls. This is why the
                    // first two catch blocks detach their entities.
                    using (DBContext db = new DBContext())
                    {
                        // First step: categories, in a transaction committed before any product is
                        // touched.
                        using (var transaction = db.Database.BeginTransaction())
                        {
                            try
                            {
                                LogHelper.API_WriteLine("GetProducts: Begin process categories.");
                                if (fetchData != null && fetchData.categories != null)
                                {
                                    foreach (ApiCategoryRequestModel category in fetchData.categories)
                                    {
                                        // Matching rule: a category with a global_id is matched on
                                        // GlobalId and created if missing. Without a global_id but
                                        // with an id, it must already exist under that local Id.
                                        // With neither key, it is created as a new local category.
                                        if (category.global_id != null)
                                        {
                                            Category globalCategory = db.Categories.Where(cate => cate.GlobalId == category.global_id).FirstOrDefault();
                                            if (globalCategory == null)
                                            {
                                                // A new global category is flagged NeedSync, so the
                                                // next PutProducts includes it in its batch.
                                                db.Categories.Add(new Category()
                                                {
                                                    GlobalId = category.global_id.Value,
                                                    Name = category.name,
                                                    Description = category.description,
                                                    Show = true,
                                                    CreatedAt = DateTime2.Now,
                                                    UpdatedAt = DateTime2.Now,
                                                    NeedSync = true
                                                });
                                                LogHelper.API_WriteLine($"GetProducts: Added new global category, name: '{category.name}'.");
                                            }
                                            else
                                            {
                                                globalCategory.Name = category.name;
                                                globalCategory.Description = category.description;
                                                globalCategory.UpdatedAt = DateTime2.Now;
                                                // An update from the server clears the flag, so this
                                                // row is not pushed back on the next PutProducts.
                                                globalCategory.NeedSync = false;
                                                LogHelper.API_WriteLine($"GetProducts: Updated global category info, name: '{category.name}'.");
                                            }
                                        }
                                        else if (category.id != null)
                                        {
                                            // A category known only by its local key is updated
                                            // but never created; a missing row is logged and
                                            // skipped.
                                            Category idCategory = db.Categories.Where(cate => cate.Id == category.id).FirstOrDefault();
                                            if (idCategory != null)
                                            {
                                                idCategory.Name = category.name;
                                                idCategory.Description = category.description;
                                                idCategory.UpdatedAt = DateTime2.Now;
                                                idCategory.NeedSync = false;
                                                LogHelper.API_WriteLine($"GetProducts: Updated category info, name: '{category.name}'.");
                                            }
                                            else
                                            {
                                                LogHelper.API_Exception($"GetProducts: Id not found, Failed to update category, name: '{category.name}'.");
                                            }
                                        }
                                        else
                                        {
                                            // With neither key, the category becomes a local row
                                            // flagged NeedSync and is pushed on a later run.
                                            db.Categories.Add(new Category()
                                            {
                                                Name = category.name,
                                                Description = category.description,
                                                Show = true,
                                                CreatedAt = DateTime2.Now,
                                                UpdatedAt = DateTime2.Now,
                                                NeedSync = true
                                            });
                                            LogHelper.API_WriteLine($"GetProducts: Added new category, name: '{category.name}'.");
                                        }
                                    }
                                }
                                // All category changes of this step go out in one save, so a
                                // failure on any one of them rolls back all of them.
                                await db.SaveChangesAsync();
                                transaction.Commit();
                                LogHelper.API_WriteLine($"GetProducts: Finish processing categories.");
                            }
                            catch
                            {
                                // The error is logged and not rethrown, so the later steps still
                                // run against whatever was committed before. The unsaved
                                // categories are dropped from the context, so the later saves do
                                // not try them again.
                                LogHelper.API_Exception("GetProducts: Getting error while processing categories, rolling back.");
                                transaction.Rollback();
                                foreach (var entry in db.ChangeTracker.Entries<Category>().ToList())
                                    entry.State = EntityState.Detached;
                            }

                        }
                        // Second step: server products, in a transaction of their own, so a
                        // failure here leaves the committed categories in place.
                        using (var transaction = db.Database.BeginTransaction())
                        {
                            try
                            {
                                LogHelper.API_WriteLine("GetProducts: Begin process products.");
                                if (fetchData != null && fetchData.products != null)
                                {
                                    // Products are split so that plain products are stored first.
                                    // Their local Ids then exist when the ingredient lists of the
                                    // second group are translated from global ids to local ids.
                                    List<ApiProductRequestModel> normalProducts = fetchData.products.Where(x => !x.HasIngredient()).ToList();
                                    List<ApiProductRequestModel> ingredientProducts = fetchData.products.Where(x => x.HasIngredient()).ToList();

                                    // The soft-delete pass has its own try, so a failure there is
                                    // only logged and the product import continues in the same
                                    // transaction.
                                    try
                                    {
                                        #region check for deleted global product

                                        LogHelper.API_WriteLine("GetProducts: Check for deleted global product.");

                                        // Global ids present in this download. The query is
                                        // deferred, so each Contains call below walks the
                                        // downloaded list again.
                                        IEnumerable<int> ids = from x in fetchData.products
                                                               where x.global_id != null
                                                               select x.global_id.Value;

                                        // Only live local products that came from the server are
                                        // candidates. Local-only products (GlobalId null) and rows
                                        // already deleted are left alone.
                                        IQueryable<Product> products = from x in db.Products
                                                        where x.DeletedAt == null && x.GlobalId != null
                                                        select x;

                                        foreach (Product product in products)
                                        {
                                            // A global product missing from the download is
                                            // soft-deleted by stamping DeletedAt. If the server
                                            // sends an empty but non-null product list, every live
                                            // global product is stamped this way.
                                            if (!ids.Contains(product.GlobalId.Value))
                                            {
                                                product.DeletedAt = DateTime2.Now;
                                            }
                                        }

                                        // The deletions are saved inside the open transaction, so
                                        // they still roll back if a later part of this step fails.
                                        await db.SaveChangesAsync();

                                        LogHelper.API_WriteLine("GetProducts: Finish remove deleted global product.");

                                        #endregion
                                    }
                                    catch
                                    {
                                        LogHelper.API_Exception("GetProducts: Getting error while deleting global products.");
                                    }

                                    foreach (ApiProductRequestModel product in normalProducts)
                                    {
                                        // Both a global id and a global category id are required;
                                        // otherwise the product is logged and skipped.
                                        if (product.global_id != null && product.global_category_id != null)
                                        {
                                            Product globalProduct = db.Products.Where(pro => pro.GlobalId == product.global_id).FirstOrDefault();
                                            // The category is found by GlobalId, so it must have
                                            // been stored by the category step or by an earlier
                                            // run. If the category step rolled back, products of
                                            // new categories end up in the not-found branch.
                                            Category globalCategory = db.Categories.Where(cate => cate.GlobalId == product.global_category_id).FirstOrDefault();
                                            if (globalProduct == null && globalCategory != null)
                                            {
                                                // New products start with zero stock, are shown on
                                                // the customer computer and are flagged NeedSync, so
                                                // the next PutProducts sends them and clears the
                                                // flag once the server confirms their Id.
                                                db.Products.Add(new Product()
                                                {
                                                    GlobalId = product.global_id.Value,
                                                    Name = product.name,
                                                    CategoryId = globalCategory.Id,
                                                    Description = product.description,
                                                    Price = product.price,
                                                    DisplayOnCustomerComputer = true,
                                                    Ingredients = product.ingredients,
                                                    Stock = 0,
                                                    CreatedAt = DateTime2.Now,
                                                    UpdatedAt = DateTime2.Now,
                                                    Unit = !string.IsNullOrEmpty(product.unit) ? product.unit : "",
                                                    NeedSync = true
                                                });
                                                // Saved at once so the row gets its database Id. The
                                                // ingredient loop below finds products with a
                                                // database query, which would not see an unsaved
                                                // addition.
                                                await db.SaveChangesAsync();
                                                LogHelper.API_WriteLine($"GetProducts: Added new global product, name: '{product.name}'.");
                                            }
                                            else if (globalProduct != null && globalCategory != null)
                                            {
                                                globalProduct.Name = product.name;
                                                globalProduct.CategoryId = globalCategory.Id;
                                                globalProduct.Ingredients = product.ingredients;
                                                globalProduct.Description = product.description;
                                                globalProduct.Price = product.price;
                                                // On update, an empty unit from the server keeps the
                                                // stored unit, whereas a new product gets an empty
                                                // string.
                                                globalProduct.Unit = !string.IsNullOrEmpty(product.unit) ? product.unit : globalProduct.Unit;
                                                globalProduct.UpdatedAt = DateTime2.Now;
                                                globalProduct.NeedSync = false;
                                                LogHelper.API_WriteLine($"GetProducts: Updated global product info, name: '{product.name}'.");
                                            }
                                            else if (globalCategory == null)
                                            {
                                                // A product whose global category is not stored
                                                // locally is logged and not written.
                                                LogHelper.API_Exception($"GetProducts: 'Global Category Id' not found, Failed to add or update global product, name '{product.name}'");
                                            }
                                            else
                                            {
                                                LogHelper.API_Exception($"GetProducts: 'Failed to add or update global product, name '{product.name}'");
                                            }
                                        }
                                        else
                                        {
                                            LogHelper.API_Exception($"GetProducts: 'Category Id' not found, Failed to add or update global product, name: '{product.name}'");
                                        }
                                    }
                                    // The add-or-update rules are the same as for plain products;
                                    // the only difference is that the ingredient list is first
                                    // rewritten to local ids.
                                    foreach (ApiProductRequestModel product in ingredientProducts)
                                    {
                                        if (product.global_id != null && product.global_category_id != null)
                                        {
                                            if (product.HasIngredient())
                                            {
                                                // Ingredients are a JSON list of Key/Value pairs
                                                // (Json.NET writes each pair as an object with Key
                                                // and Value). The key is a product's global id, and
                                                // the value is carried over unchanged.
                                                var ingredients = JsonConvert.DeserializeObject<List<KeyValuePair<int, int>>>(product.ingredients);
                                                var newIngr = new List<KeyValuePair<int, int>>();
                                                foreach (KeyValuePair<int, int> globalIngr in ingredients)
                                                {
                                                    // Each key is translated to the local Id of the
                                                    // product with that GlobalId, and pairs with no
                                                    // local product are dropped. Example:
                                                    // [{Key:7,Value:2},{Key:9,Value:1}], where GlobalId
                                                    // 7 is stored as Id 31 and nothing has GlobalId 9,
                                                    // becomes [{Key:31,Value:2}].
                                                    Product globalIngrPro = db.Products.Where(pro => pro.GlobalId == globalIngr.Key).FirstOrDefault();
                                                    if (globalIngrPro != null)
                                                        newIngr.Add(new KeyValuePair<int, int>(globalIngrPro.Id, globalIngr.Value));
                                                }
                                                // The rewritten string replaces the downloaded one,
                                                // so both the add and the update branch below store
                                                // local ids.
                                                product.ingredients = JsonConvert.SerializeObject(newIngr);
                                            }

                                            Product globalProduct = db.Products.Where(pro => pro.GlobalId == product.global_id).FirstOrDefault();
                                            Category globalCategory = db.Categories.Where(cate => cate.GlobalId == product.global_category_id).FirstOrDefault();
                                            if (globalProduct == null && globalCategory != null)
                                            {
                                                db.Products.Add(new Product()
                                                {
                                                    GlobalId = product.global_id.Value,
                                                    Name = product.name,
                                                    CategoryId = globalCategory.Id,
                                                    Description = product.description,
                                                    Price = product.price,
                                                    DisplayOnCustomerComputer = true,
                                                    Ingredients = product.ingredients,
                                                    Stock = 0,
                                                    CreatedAt = DateTime2.Now,
                                                    UpdatedAt = DateTime2.Now,
                                                    Unit = !string.IsNullOrEmpty(product.unit) ? product.unit : "",
                                                    NeedSync = true
                                                });
                                                // Saved at once as for plain products. An ingredient
                                                // product can therefore reference another ingredient
                                                // product only if that one comes earlier in the
                                                // list.
                                                await db.SaveChangesAsync();
                                                LogHelper.API_WriteLine($"GetProducts: Added new global product with ingredients, name: '{product.name}'.");
                                            }
                                            else if (globalProduct != null && globalCategory != null)
                                            {
                                                globalProduct.Name = product.name;
                                                globalProduct.CategoryId = globalCategory.Id;
                                                globalProduct.Ingredients = product.ingredients;
                                                globalProduct.Description = product.description;
                                                globalProduct.Price = product.price;
                                                globalProduct.Unit = !string.IsNullOrEmpty(product.unit) ? product.unit : globalProduct.Unit;
                                                globalProduct.UpdatedAt = DateTime2.Now;
                                                globalProduct.NeedSync = false;
                                                LogHelper.API_WriteLine($"GetProducts: Updated global product (with ingredients) info, name: '{product.name}'.");
                                            }
                                            else if (globalCategory == null)
                                            {
                                                LogHelper.API_Exception($"GetProducts: 'Global Category Id' not found, Failed to add or update global product (with ingredients), name '{product.name}'");
                                            }
                                            else
                                            {
                                                LogHelper.API_Exception($"GetProducts: 'Failed to add or update global product with ingredients, name '{product.name}'");
                                            }
                                        }
                                        else
                                        {
                                            LogHelper.API_Exception($"GetProducts: 'Category Id' not found, Failed to add or update global product, name: '{product.name}'");
                                        }
                                    }
                                }
                                // Writes the pending updates of both loops. The commit makes the
                                // soft deletions, the immediately saved additions and these
                                // updates permanent together.
                                await db.SaveChangesAsync();
                                transaction.Commit();
                                LogHelper.API_WriteLine("GetProducts: Finish processing products.");
                            }
                            catch
                            {
                                LogHelper.API_Exception("GetProducts: Getting error while processing products, rolling back.");
                                transaction.Rollback();
                                // As for the categories: the rolled-back products leave the
                                // context, so the change step neither saves nor reads them.
                                foreach (var entry in db.ChangeTracker.Entries<Product>().ToList())
                                    entry.State = EntityState.Detached;
                            }
                        }
                        // Third step: change requests keyed by local Id and local CategoryId.
                        // Their effect on the database is committed only if the server accepts the
                        // report of which items succeeded and which failed.
                        using (var transaction = db.Database.BeginTransaction()) {
                            try
                            {
                                LogHelper.API_WriteLine("GetProducts: Begin process changed products.");
                                if (fetchData != null && fetchData.productChanges != null)
                                {

                                    // Each request that gets through the loop lands in exactly one
                                    // of these lists. Success items carry their local Id, failed
                                    // ones an error text, and both lists go back in one call.
                                    var success = new List<ApiChangedProductRequestModel>();
                                    var failed = new List<ApiChangedProductRequestModel>();

                                    foreach (ApiChangedProductRequestModel product in fetchData.productChanges)
                                    {
                                        // Case split: Id and CategoryId set means update an
                                        // existing product, and both the product and the category
                                        // must exist. No Id but a CategoryId means create a new
                                        // product. No CategoryId is a failure.
                                        if (product.Id != null && product.CategoryId != null)
                                        {
                                            // Lookups here use local keys, unlike the product
                                            // step, which matches on GlobalId.
                                            Product posProduct = db.Products.Where(pro => pro.Id == product.Id.Value).FirstOrDefault();
                                            Category posCategory = db.Categories.Where(cate => cate.Id == product.CategoryId.Value).FirstOrDefault();
                                            if (posProduct != null && posCategory != null)
                                            {
                                                // A local-only product takes every field from the
                                                // request. A server-owned product (GlobalId set)
                                                // only takes DisplayOnCustomerComputer, because the
                                                // product step overwrites its other fields.
                                                if (posProduct.GlobalId == null)
                                                {
                                                    posProduct.Name = product.Name;
                                                    posProduct.CategoryId = posCategory.Id;
                                                    posProduct.DisplayOnCustomerComputer = product.DisplayOnCustomerComputer;
                                                    posProduct.Ingredients = product.Ingredients;
                                                    posProduct.Description = product.Description;
                                                    posProduct.Price = product.Price;
                                                    posProduct.Unit = !string.IsNullOrEmpty(product.Unit) ? product.Unit : posProduct.Unit;
                                                    posProduct.UpdatedAt = DateTime2.Now;
                                                    LogHelper.API_WriteLine($"GetProducts: Updated product info, name: '{product.Name}'.");
                                                    success.Add(product);
                                                }
                                                else
                                                {
                                                    posProduct.DisplayOnCustomerComputer = product.DisplayOnCustomerComputer;
                                                    posProduct.UpdatedAt = DateTime2.Now;
                                                    LogHelper.API_WriteLine($"GetProducts: Updated global product info, name: '{product.Name}'.");
                                                    success.Add(product);
                                                }
                                            }
                                            else
                                            {
                                                LogHelper.API_Exception($"GetProducts: 'Category' not found, Failed to update product, name: '{product.Name}'");
                                                // This error text travels back to the server with
                                                // the failed item.
                                                product.error = "Không tìm thấy danh mục, cập nhật dịch vụ không thành công.";
                                                failed.Add(product);
                                                continue;
                                            }
                                        }
                                        else if (product.Id == null && product.CategoryId != null)
                                        {
                                            Category posCategory = db.Categories.Where(cate => cate.Id == product.CategoryId.Value).FirstOrDefault();
                                            if (posCategory != null)
                                            {
                                                // Created with zero stock and NeedSync set, so
                                                // PutProducts later pushes it like any other local
                                                // product.
                                                Product newPosProduct = new Product()
                                                {
                                                    Name = product.Name,
                                                    CategoryId = posCategory.Id,
                                                    Ingredients = product.Ingredients,
                                                    Description = product.Description,
                                                    Price = product.Price,
                                                    DisplayOnCustomerComputer = product.DisplayOnCustomerComputer,
                                                    Stock = 0,
                                                    Unit = !string.IsNullOrEmpty(product.Unit) ? product.Unit : "",
                                                    CreatedAt = DateTime2.Now,
                                                    UpdatedAt = DateTime2.Now,
                                                    NeedSync = true
                                                };
                                                db.Products.Add(newPosProduct);
                                                // Saved inside the transaction so the database
                                                // assigns the Id. The rollback below still removes
                                                // the row if the server rejects the report.
                                                await db.SaveChangesAsync();
                                                LogHelper.API_WriteLine($"GetProducts: Added new product, name: '{product.Name}'.");
                                                // The new local Id is written into the request
                                                // object, so the report tells the server which local
                                                // product each creation produced.
                                                product.Id = newPosProduct.Id;
                                                success.Add(product);
                                            }
                                            else
                                            {
                                                LogHelper.API_Exception($"GetProducts: 'Category' not found, Failed to add new product, name: '{product.Name}'");
                                                product.error = "Không tìm thấy danh mục, thêm dịch vụ mới không thành công.";
                                                failed.Add(product);
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // A request without a CategoryId is failed whether or
                                            // not it has an Id.
                                            LogHelper.API_Exception($"GetProducts: 'Category Id' not found, Failed to add or update product, name: '{product.Name}'");
                                            product.error = "Không tìm thấy danh mục.";
                                            failed.Add(product);
                                            continue;
                                        }
                                    }
                                    LogHelper.API_WriteLine($"GetProducts: Sending back processed data to API.");
                                    // Only a true answer keeps this step's changes. On false,
                                    // additions already saved are rolled back even though they
                                    // were logged as added, and the tracked updates are not saved
                                    // by any later call in this method.
                                    bool response = await api.FetchProductResult(success, failed);
                                    if (response)
                                    {
                                        // Writes the pending updates. The additions were already
                                        // saved in this transaction and become permanent with the
                                        // commit.
                                        await db.SaveChangesAsync();
                                        transaction.Commit();
                                        LogHelper.API_WriteLine($"GetProducts: Data has been sent, operation finished.");
                                    }
                                    else
                                    {
                                        LogHelper.API_Exception($"GetProducts: Getting error while processing data, rolling back.");
                                        transaction.Rollback();
                                    }
                                }
                                // Logged whether or not any change requests were present.
                                LogHelper.API_WriteLine($"GetProducts: Finish processing products.");
                            }
                            catch
                            {
                                LogHelper.API_Exception("GetProducts: Getting error while processing products, rolling back.");
                                // An exception inside the loop ends this step before the report
                                // call, so the server gets no outcome for the batch.
                                transaction.Rollback();
                            }
                        }
                    }

                    // Called after the context is disposed, whenever the server returned data,
                    // even if some steps rolled back.
                    UpdateDataHelper.UpdateProducts();
                }
                else
                {
                    LogHelper.API_WriteLine("GetProducts: No data found, operation finished.");
                }
            }
            else
            {
                // With no reachable server, nothing is fetched and local data stays unchanged.
                LogHelper.API_Exception("GetProducts: Cannot connect to API server.");
                return;
            }
        }

        /// <summary>
        /// Pushes up to ProductPerSync flagged categories and up to ProductPerSync flagged
        /// products, then clears the flag on the items the server reports as saved. Unconfirmed
        /// items keep the flag and are offered again on a later run.
        /// </summary>
        public async Task PutProducts()
        {
            LogHelper.API_WriteLine("PutProducts: Attempt to connect to API server.");
            if (SyncProductToServer.CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("PutProducts: Sending data.");
                ApiService api = new ApiService();
                using (DBContext db = new DBContext())
                {
                    // A single batch size applies to both categories and products. It is read from
                    // the API section of the config.
                    int numberPerSync = Config.GetInt("API", "ProductPerSync");
                    // A zero or negative setting falls back to 100. For example, 250 flagged
                    // products that are all accepted take three runs: 100, 100 and 50.
                    if (numberPerSync <= 0) numberPerSync = 100;
                    // All products are loaded because GetStockFrom takes the full list to work out
                    // stock. The products sent are tracked entities, so the Stock assigned here is
                    // also written to the database when the save below runs.
                    List<Product> allProducts = db.Products.ToList();
                    var lstCategories = db.Categories.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    // Products are filtered from the already loaded list, so the same tracked
                    // instances get their Stock set, are sent and are later saved.
                    var lstProducts = allProducts.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    lstProducts.ForEach(prod => prod.Stock = prod.GetStockFrom(allProducts));
                    // When nothing is flagged, no API call is made.
                    if (lstCategories.Count <= 0 && lstProducts.Count <= 0)
                    {
                       LogHelper.API_WriteLine($"PutProducts: No data to send, finishing process.");
                    }
                    else
                    {
                        LogHelper.API_WriteLine($"PutProducts: Waiting for response data.");
                        // Sends the product entities and categories together in one request.
                        var response = await api.SyncProduct(lstProducts, lstCategories);
                        // A null response or a false success flag leaves every NeedSync flag set.
                        // The Stock values computed above are not saved either.
                        if (response != null && response.success)
                        {
                            LogHelper.API_WriteLine($"PutProducts: Processing response data.");
                            using (var transaction = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    // Success items carry local Ids. Each matching row loses its
                                    // NeedSync flag, and ids with no local row are skipped. A null
                                    // data block or list throws here and ends in the rollback
                                    // below.
                                    foreach (var item in response.data.categories.success_items)
                                    {
                                        var category = db.Categories.FirstOrDefault(x => x.Id == item.Id);
                                        if (category != null)
                                        {
                                            category.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutProducts: Updated category info, category name: '{category.Name}'.");
                                        }
                                    }
                                    foreach (var item in response.data.products.success_items)
                                    {
                                        var product = db.Products.FirstOrDefault(x => x.Id == item.Id);
                                        if (product != null)
                                        {
                                            product.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutProducts: Updated product info, product name: '{product.Name}'.");
                                        }
                                    }
                                    // One save and commit cover both lists, so either all
                                    // confirmed flags are cleared or none are.
                                    await db.SaveChangesAsync();
                                    transaction.Commit();
                                    LogHelper.API_WriteLine($"PutProducts: Processing data finished.");
                                }
                                catch
                                {
                                    LogHelper.API_Exception("PutProducts: Getting error while processing data, rolling back.");
                                    transaction.Rollback();
                                }
                            }
                        }
                        else
                        {
                            // Also reached when the server answers with success false, not only
                            // when its response is null.
                            LogHelper.API_WriteLine($"PutProducts: No data to process, operation finished.");
                        }
                    }
                }
            }
            else
            {
                // Logged only. PutProducts returns normally, so Execute still calls GetProducts,
                // which runs its own connection check.
                LogHelper.API_Exception("PutProducts: Cannot connect to API server.");
            }

        }


    }
}
