/*
 * Shows a panel of app tiles that can be dragged out as Windows shortcut files, plus a side list
 * of course links fetched as JSON from a configured URL. The constructor adapts the layout to the
 * window variant and theme and wires the handlers. The first Loaded event may add a banner
 * browser, and every Loaded event outside variant "4" refetches the course list on a background
 * thread and applies it through the dispatcher. Dragging runs across three handlers that share
 * startPoint, draggedItem, my_cursor and isDragging: mouse-down picks the tile and builds a
 * preview, mouse-move starts the drag once the pointer passes the system threshold, and feedback
 * swaps in the custom cursor. Other code adds and removes tiles through the public methods, and
 * removal also updates the tile list held by MainContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Diagnostics;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Net;
using System.Globalization;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
 
namespace APPManager
{
	/// <summary>
	/// AppList3.xaml 的互動邏輯
	/// </summary>
	/// 
	public partial class AppList3 : UserControl
	{
		/// <summary>
		/// Points to the most recently constructed instance, which the constructor sets, so other
		/// code can reach the panel without holding a reference.
		/// </summary>
		public static AppList3 self;

		/// <summary>
		/// Mouse-down position relative to the window root; mouse-move measures against it to
		/// decide when the pointer has moved far enough to start a drag.
		/// </summary>
		private Point startPoint;
		/// <summary>
		/// Tile under the pointer at mouse-down, or null; it is cleared when a move arrives with
		/// the button released, so a later move cannot start a drag for an old press.
		/// </summary>
		private AppListItemBig2 draggedItem = null;
		/// <summary>
		/// Preview card built at mouse-down; the feedback handler renders it into the drag cursor.
		/// </summary>
		private Border my_cursor = null;
		/// <summary>
		/// True only while DoDragDrop is running, which stops further mouse-move events from
		/// starting a nested drag.
		/// </summary>
		private bool isDragging = false;

		/// <summary>
		/// Limits the banner to the first Loaded event, because Loaded fires again each time the
		/// control re-enters the visual tree and each call would add another browser.
		/// </summary>
		bool isFirstLoad = true;
		
		public AppList3()
		{
			InitializeComponent();
			self = this;
			
			// In variant "4" the right-hand column and the top row are removed and the tiles are
			// centred; the Loaded and SetBanner checks for the same value skip the banner and
			// course list.
			if (MainContent.MainWindowPostfix == "4")
			{
				main_grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);

				grid_right.Visibility = Visibility.Collapsed;

				grid.RowDefinitions[0].Height = new System.Windows.GridLength(0);

				scrollViewer_applist.Margin = new Thickness(0, 0, 0, 0);

				wrapPanel.Margin = new Thickness(0, 20, 0, 20);
				wrapPanel.HorizontalAlignment = HorizontalAlignment.Center;	
			}

			if (MainContent.AppExtendedResources == "Dark")
			{
				wrapPanel.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
				main_grid.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
			}

			this.Loaded += AppList3_Loaded;

			text_link1.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
			text_link2.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
			text_link3.MouseLeftButtonUp += text_link_MouseLeftButtonUp;
			text_link4.MouseLeftButtonUp += text_link_MouseLeftButtonUp;

			wrapPanel.PreviewMouseMove += wrapPanel_PreviewMouseMove;
			wrapPanel.PreviewMouseLeftButtonDown += wrapPanel_PreviewMouseLeftButtonDown;

			btn_applyAccount.Click += btn_applyAccount_Click;
			btn_manageAccount.Click += btn_manageAccount_Click;

			// Tiles stack vertically only when no app-list URL is configured, the build is the OEM
			// version type and the system name starts with neither of the two listed prefixes.
			if (String.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL")) == true)
			{
				if (Common.version_type == Common.VersionType.AlgoStarsOEM)
				{
					if (!MainContent.TCSystemName.StartsWith("AlgoMaster") && !MainContent.TCSystemName.StartsWith("AlgoM2"))
					{
						wrapPanel.Orientation = Orientation.Vertical;
					}
				}
			}
		}

		public void SetBanner()
		{
			try
			{
				if (MainContent.MainWindowPostfix == "4")
				{
					return;
				}

				// The [LOCALE] placeholder is replaced with the current locale; an empty setting
				// stays empty and no banner is created.
				string bannerUrl = Func.GetAppGlobalPermanentData("MainPageBannerUrl").Replace("[LOCALE]", MainContent.url_locale);

				if (bannerUrl != "")
				{
					Func.SystemLogger(LogStatus.LOGSTATUS_SYSTEM, this, "[SetBanner] use WebBrowser to show banner");

					WebBrowser browser = new WebBrowser();
					browser.Source = new Uri(bannerUrl);
					browser.Height = 135;
					browser.Width = 680;
					browser.Margin = new Thickness(0, 18, 0, 25);
					browser.HorizontalAlignment = HorizontalAlignment.Center;

					// No row or column is set on the browser, so it lands in the grid's first
					// cell.
					grid.Children.Add(browser);
				}
			}
			catch(System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void wrapPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				startPoint = e.GetPosition(null);

				// Hit-tests at the pointer position inside wrapPanel to find the enclosing tile; a
				// press on empty space leaves draggedItem null, so no drag follows.
				draggedItem = TreeHelper.TryFindFromPoint<AppListItemBig2>((UIElement)sender, e.GetPosition(wrapPanel));

				if (draggedItem == null)
				{
					return;
				}

				// The preview is built only for tiles whose install button is hidden.
				if (draggedItem.btn_install.Visibility == Visibility.Visible)
				{
					return;
				}

				Image appIcon = new Image();
				appIcon.Source = draggedItem.image.Source;
				appIcon.Width = 48;
				appIcon.Height = 48;

				TextBlock appName = new TextBlock();
				appName.Text = draggedItem.text.Text;
				appName.FontSize = 15;
				appName.TextWrapping = System.Windows.TextWrapping.Wrap;
				appName.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
				appName.LineHeight = 15;
				appName.Height = 30;
				appName.Width = 100;
				appName.TextAlignment = TextAlignment.Center;
				appName.VerticalAlignment = VerticalAlignment.Center;
				appName.Margin = new Thickness(0, 5, 0, 0);

				StackPanel stackPanel = new StackPanel();
				stackPanel.Orientation = Orientation.Vertical;
				stackPanel.VerticalAlignment = VerticalAlignment.Center;
				stackPanel.HorizontalAlignment = HorizontalAlignment.Center;

				stackPanel.Children.Add(appIcon);
				stackPanel.Children.Add(appName);

				// A 102x99 white rounded card holding the icon and name, echoing the tile's look
				// for use as the drag cursor.
				my_cursor = new Border();
				my_cursor.Height = 99;
				my_cursor.Width = 102;
				my_cursor.Background = Brushes.White;
				my_cursor.CornerRadius = new CornerRadius(5);
				my_cursor.Padding = new Thickness(0);
				my_cursor.BorderBrush = Brushes.Gray;
				my_cursor.BorderThickness = new Thickness(1);
				my_cursor.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
				my_cursor.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.ClearType);
				my_cursor.Opacity = 0.9;
				my_cursor.Child = stackPanel;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void wrapPanel_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// A move without the left button pressed ends the press, so the remembered tile is
				// forgotten.
				if (e.LeftButton != MouseButtonState.Pressed)
				{
					if (draggedItem != null)
					{
						draggedItem = null; // clear data
					}

					return;
				}

				Point mousePos = e.GetPosition(null);
				Vector diff = startPoint - mousePos;

				if ((draggedItem != null) && (draggedItem.dragDropEffect != DragDropEffects.None) && (!isDragging) && (e.LeftButton == MouseButtonState.Pressed))
				{
					// The drag starts only once the pointer has moved farther than the system
					// minimum drag distance on either axis, so ordinary clicks on a tile still
					// work.
					if ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
					{
						// The temporary shortcut goes in the user temp folder, named after the app
						// plus a culture-specific postfix taken from global data.
						string shortcutPath = Path.GetTempPath() + draggedItem.appName + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture) + ".lnk";
						
						try
						{
							DataObject dragData = new DataObject();

							// Only Copy-effect tiles carry a file: a shortcut that starts the
							// manager executable with the arguments "run <appId>", for example
							// "run 12" for appId "12". Other effects drag an empty data object.
							if (draggedItem.dragDropEffect == DragDropEffects.Copy)
							{
								ShellLink ins = new ShellLink();
								ins.Target = Prop.AppRootPath + MainContent.AppManagerExeName;
								ins.Arguments = "run " + draggedItem.appId;
								ins.WorkingDirectory = Prop.AppRootPath;
								ins.Description = draggedItem.appName;
								ins.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
								ins.IconPath = draggedItem.IconFileName.Replace('\\', '/');
								ins.Save(shortcutPath);

								System.Collections.Specialized.StringCollection fileDropList = new System.Collections.Specialized.StringCollection();
								fileDropList.Add(shortcutPath);
								dragData.SetFileDropList(fileDropList);
							}

							isDragging = true;

							// DoDragDrop blocks until the drop completes or is cancelled, so the
							// feedback handler is attached for exactly that span and removed
							// afterwards, leaving default cursors for any other feedback events.
							GiveFeedbackEventHandler giveFeedbackHandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);

							this.GiveFeedback += giveFeedbackHandler;

							System.Windows.DragDrop.DoDragDrop(this, dragData, draggedItem.dragDropEffect);

							this.GiveFeedback -= giveFeedbackHandler;

							isDragging = false;
						}
						finally
						{
							// Runs after DoDragDrop has returned or thrown; when no shortcut was
							// created, File.Delete on the missing path does not throw.
							File.Delete(shortcutPath);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
        }

		private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			try
			{
				Point iconPos = Mouse.GetPosition(null);

				// A new cursor is rendered from the preview card on every feedback event, and
				// these events fire repeatedly while the drag moves.
				Mouse.SetCursor(CursorHelper.CreateCursor(my_cursor, 0, 0, 96, 96));

				if (draggedItem.dragDropEffect == DragDropEffects.Copy)
				{
					my_cursor.Visibility = Visibility.Visible;
				}

				// Turning off the default cursors stops the system drag cursor from replacing the
				// custom one.
				e.UseDefaultCursors = false;
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void btn_manageAccount_Click(object sender, RoutedEventArgs e)
		{
			MainContent.self.ShowPage(3, 1);
		}
				
		private void btn_applyAccount_Click(object sender, RoutedEventArgs e)
		{
			MainContent.OpenTradeAccount();
		}
		
		private void text_link_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Each of the four link TextBlocks carries its number in Tag, and that number
				// selects which global-data URL opens; any other tag opens nothing, and a missing
				// Tag throws and is only logged.
				switch ((sender as TextBlock).Tag.ToString())
				{
					case "1":
						OpenLink(Func.GetAppGlobalPermanentData("BrokerUrl").ToString());
						break;

					case "2":
						OpenLink(Func.GetAppGlobalPermanentData("CustomerServiceUrl").ToString());
						break;

					case "3":
						OpenLink(Func.GetAppGlobalPermanentData("WeiboUrl").ToString());
						break;

					case "4":
						OpenLink(Func.GetAppGlobalPermanentData("FBUrl").ToString());
						break;
				}
			}
			catch(System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void AppList3_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (isFirstLoad == true)
				{
					isFirstLoad = false;
					SetBanner();
				}

				// Unlike the banner, the course list is refetched on every Loaded event.
				if (MainContent.MainWindowPostfix != "4")
				{
					SetClass();
				}
			}
			catch (System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}


		private void btn_logout_Click(object sender, RoutedEventArgs e)
		{
			Func.SystemLogger(LogStatus.LOGSTATUS_SYSTEM, this, "CloseSystem from btn_logout_Click");
			MainContent.self.CloseSystem(false, true, true);
		}

		/// <summary>
		/// Adds a tile created elsewhere. The Contains check is needed because adding an element
		/// that already has a parent throws. The tile is not added to
		/// MainContent.list_appListItemBig2 here.
		/// </summary>
		public void AddAppListItem(AppListItemBig2 item)
		{
			try
			{
				// 檢查項目是否已經存在於 UI 中

				if (!wrapPanel.Children.Contains(item))
				{
					wrapPanel.Children.Add(item); // 確認項目未被添加到 UI
				}

				UpdateItemBorder();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void UpdateItemBorder()
		{
		}

		/// <summary>
		/// Removes the first tile whose appId matches from both MainContent.list_appListItemBig2
		/// and the panel; an id with no match changes nothing.
		/// </summary>
		public void RemoveAppListItem(string appid)
		{
			try
			{
				// Iterates a ToList copy because the shared list is modified inside the loop.
				foreach (AppListItemBig2 o in MainContent.list_appListItemBig2.Cast<AppListItemBig2>().ToList())
				{
					if (o.appId == appid)
					{
						if (MainContent.list_appListItemBig2.Contains(o) == true)
						{
							MainContent.list_appListItemBig2.Remove(o);
						}
						
						if (wrapPanel.Children.Contains(o) == true)
						{
							wrapPanel.Children.Remove(o);
						}

						break;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}


		private void SetClass()
		{
			try
			{
				// The download runs on its own STA thread so the network call does not block the
				// UI, and every control update is posted back through Dispatcher.
				Thread thread = new Thread(() =>
				{
					try
					{
						string url = Func.GetAppGlobalPermanentData("ClassChoiceUrl").Replace("[LOCALE]", MainContent.url_locale);

						if (url != "")
						{
							// A yyyyMMddHHmmss timestamp is joined with "&", so the configured URL
							// must already contain a query string; the request URL changes every
							// second.
							HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + "&" + DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));

							if (MainContent.m_proxy != null)
							{
								req.Proxy = MainContent.m_proxy;
							}

							req.Method = "GET";
							req.KeepAlive = false;
							req.ServicePoint.Expect100Continue = false;
							req.ContentType = "text/plain";
							
							using (Stream stream = req.GetResponse().GetResponseStream())
							{
								if (stream == null)
								{
									stream.Close();
								}
								else
								{
									Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
									StreamReader reader = new StreamReader(stream, encoding);
									string data = reader.ReadToEnd();

									reader.Close();
									stream.Close();

									// Queued at Background priority, so the update waits behind
									// input and rendering work.
									Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
									{
										try
										{
											// Eight hidden ClassItem slots are created on the
											// first successful fetch and reused by later ones.
											if (stackPanel_class.Children.Count == 0)
											{
												for (int i = 0; i < 8; i++)
												{
													ClassItem classItem = new ClassItem();
													classItem.text_className.Text = "";
													classItem.Tag = "";
													classItem.Margin = new Thickness(0, 10, 0, 0);
													classItem.Visibility = Visibility.Collapsed;
													stackPanel_class.Children.Add(classItem);
												}
											}

											if (data != null)
											{
												// Only a top-level JSON array is used; any other
												// JSON gives null and leaves the list unchanged.
												JArray array = JsonConvert.DeserializeObject(data) as JArray;

												if (array != null)
												{
													int count = 0;

													foreach (JObject o in array)
													{
														// count tracks accepted entries: the first goes to
														// the featured image and text, later ones fill
														// stackPanel_class slots 1 to 6, so at most seven
														// are shown.
														if (count >= 7)
														{
															return;
														}

														// An entry that lacks any of the four keys, or whose
														// urlCourse is not an absolute http or https URL, is
														// skipped without taking a slot. A non-numeric index
														// makes int.Parse throw; the catch below handles it
														// and no further entries are processed.
														if ((o["id"] != null) && (o["name"] != null) && (o["index"] != null) && (o["urlCourse"] != null))
														{
															int index = int.Parse(o["index"].ToString());
															string id = o["id"].ToString().Trim();
															string name = o["name"].ToString().Trim();
															string urlCourse = o["urlCourse"].ToString().Trim();

															if (!IsWebUrl(urlCourse))
															{
																continue;
															}

															if (name.Contains("<img") == true)
															{
																// A name that embeds an image tag keeps only the
																// text after the last '>', so "<img src=a.png>
																// Intro" becomes "Intro".
																string[] splitData = name.Split('>');
																name = splitData[splitData.Length - 1].Trim();
															}
															
															if (count == 0)
															{
																stackPanel_firstClass.Visibility = Visibility.Visible;

																image_firstClass.Tag = urlCourse;
																image_firstClass.PreviewMouseLeftButtonUp -= image_firstClass_PreviewMouseLeftButtonUp;	// 避免太多重覆事件
																image_firstClass.PreviewMouseLeftButtonUp += image_firstClass_PreviewMouseLeftButtonUp;

																text_firstClass.Text = name;
																text_firstClass.Tag = urlCourse;
																text_firstClass.MouseLeftButtonUp -= text_MouseLeftButtonUp;	// 避免太多重覆事件
																text_firstClass.MouseLeftButtonUp += text_MouseLeftButtonUp;
															}
															else
															{
																ClassItem classItem = stackPanel_class.Children[count] as ClassItem;
																classItem.text_className.Text = name;
																classItem.Tag = urlCourse;
																classItem.Margin = new Thickness(0, 10, 0, 0);
																classItem.Visibility = Visibility.Visible;
															}

															count++;
														}
													}

													// Collapses slots from array.Count upward; with
													// eight slots and a three-element array, slots 3 to
													// 7 are collapsed.
													for (int i = stackPanel_class.Children.Count - 1; i > array.Count - 1; i--)
													{
														stackPanel_class.Children[i].Visibility = Visibility.Collapsed;
													}
												}
											}
										}
										catch (Exception ex)
										{
											Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
										}
									}
									));
								}
							}
						}
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
					}
				}
				);

				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
			catch (System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Accepts only absolute http or https URLs; a relative path or an ftp URL returns false.
		/// </summary>
		private static bool IsWebUrl(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		private void image_firstClass_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Image image = sender as Image;

				if (image != null)
				{
					if (image.Tag != null)
					{
						// The locale is added with "&", so a course URL stored in Tag must already
						// contain a query string.
						OpenLink(image.Tag.ToString() + "&locale=" + MainContent.url_locale);
					}
				}
			}
			catch(System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void text_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				TextBlock text = sender as TextBlock;

				if (text != null)
				{
					if (text.Tag != null)
					{
						OpenLink(text.Tag.ToString() + "&locale=" + MainContent.url_locale);
					}
				}
			}
			catch(System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Passes the URL to the shell so its default handler opens it, and an empty string does
		/// nothing. If that fails, the error is logged and iexplore is tried, and a failure there
		/// is not caught here.
		/// </summary>
		public void OpenLink(string url)
		{
			try
			{
				if (url != "")
				{
					Process.Start(new ProcessStartInfo(url));
				}
			}
			catch(System.Exception ex)
			{
				Func.SystemLogger(LogStatus.LOGSTATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

				if (url != "")
				{
					Process.Start("iexplore", url);
				}
			}
		}

		private void ScrollViewer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The scrollbar shows only while the pointer is over the list.
			scrollViewer_applist.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
		}

		private void ScrollViewer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			scrollViewer_applist.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}
	}
}
