/*
 * Shows the system log records in a data grid, filtered by a date range and by user name or PC
 * name, one page at a time. Every handler changes the shared page state or the filter inputs and
 * then calls GetData. GetData reads the controls on the UI thread and runs the database query on a
 * background task. It then sends the page count and the grid rows back to the UI thread through
 * the Dispatcher.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SelraNor.Views
{
	public partial class SystemLogControl : UserControl
	{
		class TempModel
		{
			public int Id { get; set; }
			public string PcName { get; set; }
			public string Username { get; set; }
			public DateTime EnterDatetime { get; set; }
			public string TimeUsed { get; set; }
			public decimal MonneyAccountUsed { get; set; }
			public decimal MonneyPromotionUsed { get; set; }
			public string Note { get; set; }
		}

		/// <summary>
		/// The grid is bound to this collection once in the constructor, and GetData changes it
		/// only inside Dispatcher.Invoke.
		/// </summary>
		ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();

		decimal page = 1;
		decimal totalPage = 1;
		/// <summary>
		/// Rows per page, 25 by default. The constructor replaces it with the configured page size,
		/// and if that read throws, 25 is kept.
		/// </summary>
		decimal step = 25;

		public SystemLogControl()
		{
			InitializeComponent();
			cbFilterType.SelectedValuePath = "Key";
			cbFilterType.DisplayMemberPath = "Value";
			cbFilterType.ItemsSource = new Dictionary<int, string> { { 0, "Người dùng" }, { 1, "Tên máy" } };
			cbFilterType.SelectedIndex = 0;
			dpStartDate.SelectedDate = DateTime2.Now.AddDays(-1);
			dpEndDate.SelectedDate = DateTime2.Now;
			txtCurrentPage.Text = page.ToString();
			txtTotalPage.Text = totalPage.ToString();
			try
			{ step = Config.GetDecimal("UI", "StorageTransactionPageSize"); }
			catch { }
			dgSystemLogList.ItemsSource = dgList;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			GetData();
		}


		private void btnReload_Click(object sender, RoutedEventArgs e)
		{
			dpStartDate.SelectedDate = DateTime2.Now.AddDays(-1);
			dpEndDate.SelectedDate = DateTime2.Now;
			txtFilterValue.Text = "";

			GetData();
		}

		private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				e.Handled = true;
			}
		}

		private void txtCurrentPage_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				// Only a whole page number from 1 to totalPage is accepted. Any other input puts
				// the current page number back in the box.
				if (decimal.TryParse(txtCurrentPage.Text, out var result) == true
					&& result >= 1
					&& result <= totalPage)
				{
					page = result;

					GetData();
				}
				else
					txtCurrentPage.Text = page.ToString("G0");
			}
		}

		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			GetData();
		}

		private void btnPreviousPage_Click(object sender, RoutedEventArgs e)
		{
			if (page - 1 >= 1)
			{
				page--;
				GetData();
			}
			txtCurrentPage.Text = page.ToString("G0");
		}

		private void btnNextPage_Click(object sender, RoutedEventArgs e)
		{
			if (page + 1 <= totalPage)
			{
				page++;
				GetData();
			}
			txtCurrentPage.Text = page.ToString("G0");
		}

		private void GetData()
		{
			DateTime? enterDatetime = null;
			DateTime? endDatetime = null;

			if (dpStartDate.SelectedDate.HasValue)
				enterDatetime = DateTime2.StartOfDay(dpStartDate.SelectedDate.Value);

			if (dpEndDate.SelectedDate.HasValue)
				endDatetime = DateTime2.EndOfDay(dpEndDate.SelectedDate.Value);

			// The filter values are read here, before Task.Run, because WPF controls can only be
			// read on the UI thread.
			var textSearch = txtFilterValue.Text.ToLower();

			var filterType = cbFilterType.SelectedIndex;

			Task.Run(() =>
			{
				using (var db = new DBContext())
				{
					var q = db.SystemLogs as IQueryable<SystemLog>;

					if (enterDatetime.HasValue)
					{
						// A log must start on or after the start of the first day and end by the
						// end of the last day, so it has to lie wholly inside the range.
						q = q.Where(item => item.EnterDateTime >= enterDatetime);
					}

					if (endDatetime.HasValue)
					{
						q = q.Where(item => item.EndDateTime <= endDatetime);
					}

					if (!string.IsNullOrWhiteSpace(textSearch))
					{
						if (filterType == 0)
						{
							// Both sides are lowered, so the match ignores case.
							q = q.Where(sysitem => db.Users.FirstOrDefault(user => user.Id == sysitem.UserId && user.Name.ToLower().Contains(textSearch)) != null);
						}

						if (filterType == 1) q = q.Where(sysitem => sysitem.PcName.ToLower().Contains(textSearch));
					}

					// For example, 60 rows at 25 per page gives 2.4, rounded up to 3 pages. No
					// rows gives 0, which the next line raises to 1.
					totalPage = Math.Ceiling(q.Count() / step);
					if (totalPage < 1) totalPage = 1;

					Dispatcher.Invoke(() =>
					{
						txtTotalPage.Text = totalPage.ToString("G0");
						// A narrower filter can leave the current page past the end, for example
						// page 3 of a result that now has 1 page. Here the page is moved back to
						// the last one.
						if (page > totalPage)
						{
							page = totalPage;
							txtCurrentPage.Text = page.ToString("G0");
						}
					});


					// On page 3 with 25 rows per page, this skips 50 rows and takes 25.
					var skip = Convert.ToInt32((page - 1) * step);
					var take = Convert.ToInt32(step);

					var dataList = q.OrderByDescending(x => x.EndDateTime).Skip(skip).Take(take).ToList();

					Dispatcher.Invoke(() => { dgList.Clear(); });

					foreach (var sysLog in dataList)
					{
						// A null TimeUsed counts as zero minutes. The hours are not wrapped at a
						// day, so 135 minutes shows as 02:15 and 1500 minutes as 25:00.
						var timeUsed = TimeSpan.FromMinutes(sysLog.TimeUsed ?? 0);

						var model = new TempModel()
						{
							Id = sysLog.Id,
							PcName = sysLog.PcName,
							Username = db.Users.FirstOrDefault(user => user.Id == sysLog.UserId)?.UserName,
							EnterDatetime = sysLog.EnterDateTime,
							TimeUsed = $"{(int)timeUsed.TotalHours:D2}:{timeUsed.Minutes:D2}",
							MonneyAccountUsed = sysLog.MonneyAccountUsed ?? 0,
							MonneyPromotionUsed = sysLog.MonneyPromotionUsed ?? 0,
							Note = sysLog.Note ?? "",
						};

						Dispatcher.Invoke(() => dgList.Add(model));
					}
				}
			});
		}
	}
}
