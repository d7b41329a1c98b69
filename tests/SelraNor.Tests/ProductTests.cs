using System.Collections.Generic;
using SelraNor.Models;
using Xunit;

namespace SelraNor.Tests
{
    public class ProductTests
    {
        static Product Item(int id, int stock, params (int id, int qty)[] ingredients)
        {
            var product = new Product { Id = id, Stock = stock };
            if (ingredients.Length > 0)
            {
                var list = new List<KeyValuePair<int, int>>();
                foreach (var (ingrId, qty) in ingredients)
                    list.Add(new KeyValuePair<int, int>(ingrId, qty));
                product.SetIngredients(list);
            }
            return product;
        }

        // GetStockFrom takes the ingredient rows as a list, so no database is needed
        // (SyncProductToServer passes it every product).
        [Fact]
        public void CombinedStockIsTheLeastIngredientStockOverItsQuantity()
        {
            var coffee = Item(5, 7);
            var milk = Item(7, 9);
            var all = new List<Product> { coffee, milk };

            // A plain product keeps its own stock.
            Assert.Equal(7, coffee.GetStockFrom(all));
            // min(7 / 2, 9 / 1) = min(3, 9); the combined product's own Stock is ignored.
            Assert.Equal(3, Item(10, 50, (5, 2), (7, 1)).GetStockFrom(all));

            // A combined ingredient counts by its own combined stock: 3 / 2 = 1.
            all.Add(Item(10, 0, (5, 2), (7, 1)));
            Assert.Equal(1, Item(11, 0, (10, 2)).GetStockFrom(all));
        }

        [Fact]
        public void IngredientsRoundTripAndEmptyListsMeanAPlainProduct()
        {
            var combined = Item(10, 0, (5, 2), (7, 1));
            Assert.True(combined.HasIngredient());
            Assert.Equal(new[] { new KeyValuePair<int, int>(5, 2), new KeyValuePair<int, int>(7, 1) }, combined.GetIngredients());

            // Null, empty text, an empty list and unreadable text all count as no ingredients, and
            // such a product's stock is its own.
            foreach (var text in new[] { null, "", "[]", "not json" })
            {
                var plain = new Product { Stock = 4, Ingredients = text };
                Assert.False(plain.HasIngredient());
                Assert.Empty(plain.GetIngredients());
                Assert.Equal(4, plain.GetStockFrom(new List<Product>()));
            }
        }
    }
}
