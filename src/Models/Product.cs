/*
 * Maps a product row and adds stock logic for composite products. A product whose Ingredients JSON
 * holds at least one pair is built from other products, so its stock is derived from theirs and
 * its stock changes are passed down to them. A plain product uses its own Stock column instead.
 * GetStock, DecreaseStock and IncreaseStock each open their own DBContext and recurse through
 * nested ingredients, while GetStockFrom does the same work over an in-memory list.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;

namespace SelraNor.Models
{
    public class Product
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { set; get; }
        public int? GlobalId { set; get; }
        [Required]
        public int CategoryId { set; get; }
        [Required]
        public string Name { set; get; }
        [Required]
        public decimal Price { set; get; }
        public string Unit { set; get; }
        [Required]
        public int Stock { set; get; }
        /// <summary>
        /// JSON array of Key/Value pairs, written by SetIngredients: Key is an ingredient product
        /// Id, and Value is the number of units of it used per unit of this product.
        /// </summary>
        public string Ingredients { set; get; }
        /// <summary>
        /// Enable - Show giá sản phẩm bên Client App
        /// </summary>
        public bool DisplayOnCustomerComputer { set; get; }
        public string Description { set; get; }
        public DateTime CreatedAt { set; get; }
        public DateTime UpdatedAt { set; get; }
        public DateTime? DeletedAt { set; get; }
        /// <summary>
        /// The stock methods set this to true whenever they change Stock or UpdatedAt on a plain
        /// product.
        /// </summary>
        public bool NeedSync { get; set; }

        #region NOT_MAPPED

        /// <summary>
        /// Not stored in the table; it is rebuilt from the app base directory on each read, so Id
        /// 42 gives &lt;base&gt;/productimages/42.jpg.
        /// </summary>
        [NotMapped]
        public string ImagePath
        {
            get
            {
                return Path.Combine(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "productimages"),
                    string.Format("{0}.jpg", Id));
            }
        }
        [NotMapped]
        public bool HasImage => File.Exists(ImagePath);

        /// <summary>
        /// Returns false for null, empty or unparsable JSON and for an empty list, so only a list
        /// with at least one pair makes the product composite.
        /// </summary>
        public bool HasIngredient()
        {
            try
            {
                if (string.IsNullOrEmpty(Ingredients))
                    return false;

                var data = JsonConvert.DeserializeObject<List<KeyValuePair<int, int>>>(Ingredients);
                return data.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        public void SetIngredients(List<KeyValuePair<int, int>> ingredients)
        {
            Ingredients = JsonConvert.SerializeObject(ingredients);
        }

        /// <summary>
        /// Returns an empty list rather than null when HasIngredient is false.
        /// </summary>
        public List<KeyValuePair<int, int>> GetIngredients()
        {
            if (HasIngredient())
                return JsonConvert.DeserializeObject<List<KeyValuePair<int, int>>>(Ingredients);

            return new List<KeyValuePair<int, int>>();
        }
        /// <summary>
        /// Composite stock is the smallest number of whole units the ingredients allow, using
        /// integer division and recursing into nested composites. For example, pairs (5,2) and
        /// (7,1), with product 5 at 9 and product 7 at 3, give min(9/2=4, 3/1=3) = 3.
        /// </summary>
        public int GetStock
        {
            get
            {
                using (var db = new DBContext())
                {
                    if (HasIngredient())
                    {
                        List<KeyValuePair<int, int>> prodList = this.GetIngredients();
                        int? stock = null;
                        prodList.ForEach(ingr =>
                        {
                            var p = db.Products.FirstOrDefault(x => x.Id == ingr.Key);

                            var computeStock = p.GetStock / ingr.Value;
                            if (stock.HasValue)
                                stock = stock.Value > computeStock ? computeStock : stock.Value;
                            else
                                stock = computeStock;
                        });
                        return stock.HasValue ? stock.Value : 0;
                    }
                    return this.Stock;
                }

            }
        }

        /// <summary>
        /// A composite product changes no Stock of its own; instead quantity times the per-unit
        /// amount is taken from each ingredient, so 3 units with the pair (5,2) take 6 from product
        /// 5.
        /// </summary>
        public void DecreaseStock(int quantity)
        {
            using (var db = new DBContext())
            {
                if (HasIngredient())
                {
                    List<KeyValuePair<int, int>> prodList = this.GetIngredients();
                    prodList.ForEach(ingr =>
                    {
                        var p = db.Products.FirstOrDefault(x => x.Id == ingr.Key);
                        if (p != null)
                            p.DecreaseStock(quantity * ingr.Value);
                    });
                    // The ingredient products were loaded by this context, so this SaveChanges is
                    // what persists their changed Stock.
                    db.SaveChanges();
                }
                else
                {
                    Stock -= quantity;
                    // Stock is clamped at 0, so taking 6 from 4 leaves 0, not -2.
                    if (Stock < 0)
                        Stock = 0;
                    UpdatedAt = DateTime2.Now;
                    NeedSync = true;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Mirrors DecreaseStock but adds quantity times each per-unit amount, with no upper clamp.
        /// </summary>
        public void IncreaseStock(int quantity)
        {
            using (var db = new DBContext())
            {
                if (HasIngredient())
                {
                    List<KeyValuePair<int, int>> prodList = this.GetIngredients();
                    prodList.ForEach(ingr =>
                    {
                        var p = db.Products.FirstOrDefault(x => x.Id == ingr.Key);
                        if (p != null)
                            p.IncreaseStock(quantity * ingr.Value);
                    });
                    db.SaveChanges();
                }
                else
                {
                    Stock += quantity;

                    UpdatedAt = DateTime2.Now;
                    NeedSync = true;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Computes the same minimum as GetStock but over the given list, with no database access;
        /// the list must hold every ingredient at every nesting level.
        /// </summary>
        public int GetStockFrom(List<Product> prodList)
        {
            if (HasIngredient())
            {
                List<KeyValuePair<int, int>> ingrList = this.GetIngredients();
                int? stock = null;
                ingrList.ForEach(ingr =>
                {
                    var p = prodList.FirstOrDefault(x => x.Id == ingr.Key);

                    var computeStock = p.GetStockFrom(prodList) / ingr.Value;
                    if (stock.HasValue)
                        stock = stock.Value > computeStock ? computeStock : stock.Value;
                    else
                        stock = computeStock;
                });
                return stock.HasValue ? stock.Value : 0;
            }
            return this.Stock;
        }
        #endregion
    }
}
