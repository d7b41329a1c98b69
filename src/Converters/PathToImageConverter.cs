using SelraNor.Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace SelraNor.Converters
{
    /// <summary>
    /// Turns a file path into a thumbnail image. A null, empty or missing path returns null, so the
    /// binding shows no image.
    /// </summary>
    public class PathToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            // Sử dụng kích thước mặc định, có thể điều chỉnh qua parameter
            int thumbnailSize = 260;
            // The parameter may override the 260 px size. Text that is not a number is ignored and
            // 260 is kept.
            if (parameter != null && int.TryParse(parameter.ToString(), out int customSize))
            {
                thumbnailSize = customSize;
            }

            // Đọc file và tạo ảnh với kích thước đã chọn
            var bytes = File.ReadAllBytes(path);
            return ImageHelper.BytesToImageEfficiently(bytes, thumbnailSize);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
