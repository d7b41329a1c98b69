using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNor.ViewModel.Data
{
   internal class DataPreviewViewModel
    {
        public DataPreviewViewModel() { }
        /// <summary>
        /// Reads lines of "username|amount"; blank lines, lines without exactly one separator, and
        /// non-integer amounts are skipped. A missing file or a read error returns what was
        /// gathered so far, possibly empty.
        /// </summary>
        public List <UserPreview> ReadAccountData(string filePath)
        {

                List<UserPreview> users = new List<UserPreview>();

                // Kiểm tra nếu file tồn tại
                if (!File.Exists(filePath))
                {
                    Console.WriteLine("Lỗi: Không tìm thấy tệp!");
                return users;
                }

                try
                {
                    foreach (string line in File.ReadLines(filePath))
                    {
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // Tách dữ liệu theo "|"
                        string[] parts = line.Split('|');

                        // Only whole numbers parse, e.g. "an|50000" is kept but "an|50.5" is
                        // skipped.
                        if (parts.Length == 2 && int.TryParse(parts[1], out int amount))
                        {
                        users.Add(new UserPreview
                        {
                            Username = parts[0],
                            Amount = amount
                        });
                        }
                        else
                        {
                            Console.WriteLine("Dòng không hợp lệ, bỏ qua: " + line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Đã xảy ra lỗi khi đọc tệp: " + ex.Message);
                }
                return users;
            }
    }

    public class UserPreview
    {
        public string Username { get; set; }
        public decimal Amount { get; set; }
    }
}
