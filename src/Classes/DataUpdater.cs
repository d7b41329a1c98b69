/*
 * Tops up lookup rows on a database that may already exist. It makes sure the BONUS permission
 * action and the Bonus order type exist, and inserts the three payment methods when that table is
 * empty. Opening the context triggers DBInitializer, so on a freshly created database the first
 * two rows are already seeded and their inserts are skipped. Any exception is swallowed, and
 * whatever was saved before it stays saved.
 */
using SelraNor.Models;
using SelraNor.Models.Entities;
using System;
using System.Linq;

namespace SelraNor.Classes
{
    public static class DataUpdater
    {
        public static void EnsureData()
        {
            using (var db = new DBContext())
            {
                try
                {
                    // Kiểm tra và thêm quyền BONUS
                    var bonusPermission = db.PermissionActions.FirstOrDefault(p => p.Id == (int)Enums.PermissionAction.BONUS);
                    // Both lookups run before either insert, so they reflect the database as it
                    // was when EnsureData started.
                    var bonusOrderType = db.OrderTypes.FirstOrDefault(p => p.Id == Enums.OrderType.Bonus);
                    
                    if (bonusPermission == null)
                    {
                        db.PermissionActions.Add(new PermissionAction
                        {
                            Id = (int)Enums.PermissionAction.BONUS,
                            Action = "BONUS"
                        });
                        // This is saved at once, so the row persists even if a later step throws
                        // into the silent catch.
                        db.SaveChanges();
                    }
                    
                    if (bonusOrderType == null)
                    {
                        db.OrderTypes.Add(new OrderType
                        {
                            Id = Enums.OrderType.Bonus,
                            Name = "Tặng tiền"
                        });
                        db.SaveChanges();
                    }
                    
                    // Kiểm tra và thêm PaymentMethod
                    if (db.PaymentMethods.Count() == 0)
                    {
                        db.PaymentMethods.Add(new PaymentMethod { Id = Enums.PaymentMethod.Balance, Name = "Tài khoản hội viên" });
                        db.PaymentMethods.Add(new PaymentMethod { Id = Enums.PaymentMethod.Cash, Name = "Tiền mặt" });
                        db.PaymentMethods.Add(new PaymentMethod { Id = Enums.PaymentMethod.BankTransfer, Name = "Chuyển khoản" });
                        db.SaveChanges();
                    }
                }
                catch (Exception)
                {
                    // Bỏ qua lỗi nếu có vấn đề trong quá trình cập nhật dữ liệu
                }
            }
        }
    }
} 
