/*
 * Checks whether the component named by the UpdateManagerKey entry of update.xml has a newer build
 * on the server, then downloads and installs it over the application folder.
 * CheckAvailableUpdateManager reads update.xml on a background thread and asks AppManagerInfo for
 * the server version. updateManagerInfo_OnCompletedEvent then downloads a binary, installs a zip
 * already on disk, or fetches the recorded new version. A finished binary download leads to
 * UpdateManager, which unzips and copies the files and then records the new version in update.xml
 * and in the updater config files. The four instance fields are shared between these steps and are
 * written from worker threads.
 */
using I4Framework.Serializable;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace APPManager.Download
{
    class CheckUpdateManagerUpdate
    {
		public static CheckUpdateManagerUpdate self;
		/// <summary>
		/// Filled from update.xml by CheckAvailableUpdateManager; the completion handler reads it
		/// to build the zip path and to choose which version to download.
		/// </summary>
		public string update_manager_id = "";
		public string update_manager_ver = "";
		public string update_manager_new_ver = "";
		/// <summary>
		/// Holds the version reported by AppManagerInfo, or the version passed to DownloadBinary.
		/// </summary>
		public string update_manager_server_ver = "";

		/// <summary>
		/// Returns at once and does its work on a new MTA thread. If update.xml is absent, nothing
		/// is fetched. A missing key or a failed read is caught and logged on that thread.
		/// </summary>
		public void CheckAvailableUpdateManager()
        {
			Thread t0 = new Thread(() => 
			{
				try
				{
					if (!File.Exists(I4Framework.Prop.AppRootPath + @"update.xml"))
					{
						return;
					}

					Property<string, string> property = Common.ReadUpdateXml();
					update_manager_id = property["UpdateManagerKey"];
					update_manager_ver = property["UpdateManagerCurrVer"];
					update_manager_new_ver = property["UpdateManagerNewVer"];

					AppManagerInfo appInfo = new AppManagerInfo();
					// The handlers are attached before Download is called, so the result reaches
					// updateManagerInfo_OnCompletedEvent or the failure handler.
					appInfo.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(updateManagerInfo_OnCompletedEvent);
					appInfo.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(updateManagerInfo_OnFailedEvent);
					appInfo.Download(update_manager_id);
				}
				catch (Exception ex)
				{
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
				}
			});

			t0.SetApartmentState(ApartmentState.MTA);
			t0.Start();
		}

		/// <summary>
		/// A failed version lookup is only logged and is not retried, so the check runs again only
		/// when CheckAvailableUpdateManager is called again.
		/// </summary>
		private void updateManagerInfo_OnFailedEvent(object sender, EventArgs e)
		{
			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "updateManagerInfo_OnFailedEvent" });
		}

		/// <summary>
		/// Overwrites update_manager_server_ver and update_manager_new_ver before starting the
		/// thread, so the download uses the values passed in rather than the ones read from
		/// update.xml.
		/// </summary>
		public void DownloadBinary(string id, string version, string curr_version)
        {
			update_manager_server_ver = version;
			update_manager_new_ver = curr_version;
			Thread t0 = new Thread(() =>
			{
				try
				{
					AppManagerBinary appBinary = new AppManagerBinary();
					appBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
					appBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);
					// Passes the id, the server version, the update.xml key name
					// UpdateManagerNewVer and the previous new version to AppManagerBinary.
					appBinary.Download(id, update_manager_server_ver, "UpdateManagerNewVer", update_manager_new_ver);
				}
				catch (Exception ex)
				{
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
				}
			});

			t0.SetApartmentState(ApartmentState.MTA);
			t0.Start();
		}

		/// <summary>
		/// Decides the next step after the server version is known. For example, with id X and
		/// recorded new version 1.2: if CompareVersion(server, "1.2") is true, the server build is
		/// downloaded. Otherwise Update\X.1.2.zip is installed if it is present. If the zip is
		/// absent and 1.2 differs from the current version, build 1.2 is downloaded.
		/// </summary>
		private void updateManagerInfo_OnCompletedEvent(object sender, EventArgs e)
		{
			AppManagerInfo appInfo = sender as AppManagerInfo;
			update_manager_server_ver = appInfo.version;
			if (MainContent.CompareVersion(update_manager_server_ver, update_manager_new_ver))
			{
				DownloadBinary(update_manager_id, update_manager_server_ver, update_manager_new_ver);
			}
			else
			{
				if (File.Exists(I4Framework.Prop.AppRootPath + "Update\\" + update_manager_id + "." + update_manager_new_ver + ".zip"))
				{
					UpdateManager();
				}
				else if (update_manager_new_ver != update_manager_ver)
				{
					// Mirrors DownloadBinary but downloads the recorded new version and passes the
					// current version as the last argument. It does not change the fields.
					Thread t0 = new Thread(() =>
					{
						try
						{
							AppManagerBinary appBinary = new AppManagerBinary();
							appBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
							appBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);
							appBinary.Download(update_manager_id, update_manager_new_ver, "UpdateManagerNewVer", update_manager_ver);
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
						}
					});
					t0.SetApartmentState(ApartmentState.MTA);
					t0.Start();
				}
			}
		}

		private void updateManagerBinary_OnFailedEvent(object sender, EventArgs e)
		{
			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "updateManagerBinary_OnFailedEvent" });
		}

		/// <summary>
		/// Installation always goes through UpdateManager, which reads update.xml again itself
		/// instead of using the fields.
		/// </summary>
		private void updateManagerBinary_OnCompletedEvent(object sender, EventArgs e)
		{
			UpdateManager();
		}

		private void UpdateManager()
		{
			try
			{
				// These locals hide the fields of the same name, so the install uses what
				// update.xml contains now and not the values cached earlier.
				string update_manager_id = "";
				string update_manager_ver = "";
				string update_manager_new_ver = "";
				string file = I4Framework.Prop.AppRootPath + @"update.xml";
				string fileDecrypt = I4Framework.Prop.AppRootPath + @"update_decrypt.xml";
				if (!File.Exists(file))
				{
					return;
				}
				// A timeout of -1 waits indefinitely. The lock is held until the finally block, so
				// other readers of update.xml that use this lock wait while files are replaced.
				Common._readerWriterLock_updateXml.AcquireWriterLock(-1);

				XmlDocument xmlDoc = new XmlDocument();

				List<string> recordList = File.ReadLines(file).ToList();
				// A plain file is recognised by <root> on its first line; any other content is
				// treated as encrypted. An empty file makes recordList[0] throw, which the outer
				// catch logs.
				if (recordList[0].Trim().ToLower().Contains("<root>"))
				{
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, null, new string[] { "[UpdateManager] update.xml is decrypt file" });
					xmlDoc.Load(file);
				}
				else
				{
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
					// Common is set up with the entry assembly's folder before AesDecryptFile uses
					// Common.cryptoKey. The decrypted copy is written to update_decrypt.xml, and
					// its presence later decides how the file is saved.
					Common.SetInit(fileInfo.Directory.FullName + @"\");
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, null, new string[] { "[UpdateManager] update.xml is encrypt file" });
					Common.AesDecryptFile(file, fileDecrypt, Common.cryptoKey);
					xmlDoc.Load(fileDecrypt);
				}

				// Each property node is read by position: attribute 0 is the key and attribute 1
				// is the value. Unknown keys are ignored.
				XmlNodeList xmlNodeList = xmlDoc.SelectNodes("//property");
				foreach (XmlNode node in xmlNodeList)
				{
					XmlAttributeCollection attributeCollection = node.Attributes;
					switch (attributeCollection[0].Value)
					{
						case "UpdateManagerKey":
							update_manager_id = attributeCollection[1].Value;
							break;
						case "UpdateManagerCurrVer":
							update_manager_ver = attributeCollection[1].Value;
							break;
						case "UpdateManagerNewVer":
							update_manager_new_ver = attributeCollection[1].Value;
							break;
					}
				}

				bool xmlSave = false;
				// Nothing is installed unless an id and a new version are known and the new
				// version differs from the current one. In that case xmlSave stays false and
				// nothing is written.
				if (update_manager_id != "" && update_manager_new_ver != "" &&
					update_manager_ver != update_manager_new_ver)
				{
					string binaryPath = I4Framework.Prop.AppRootPath;
					string update_tempfolder = I4Framework.Prop.AppRootPath + "Update";
					string update_file_tempfolder = I4Framework.Prop.AppRootPath + "Update\\Unzip";
					// For example, with AppRootPath C:\App\, id X and version 1.2, this gives
					// C:\App\Update\X.1.2.zip.
					string temp_file = update_tempfolder + "\\" + update_manager_id + "." + update_manager_new_ver + ".zip";

					FileInfo targetFileInfo = new FileInfo(temp_file);
					if (File.Exists(temp_file))
					{
						// A zero-length zip is deleted without being installed, so the next check
						// can download it again.
						if (targetFileInfo.Length > 0)
						{
							// The unzip folder is recreated empty so that files left from an
							// earlier attempt are not copied along with the new ones.
							if (System.IO.Directory.Exists(update_file_tempfolder))
							{
								MainContent.DeleteDirectory(update_file_tempfolder);
							}
							System.IO.Directory.CreateDirectory(update_file_tempfolder);

							// The encoding for names inside the zip comes from the
							// AppBinaryEncoding app property, with UTF-8 as the default.
							Encoding encoding = Encoding.GetEncoding((I4Framework.Func.GetAppProperty("AppBinaryEncoding", "UTF-8")).ToString());
							if (MainContent.UnZip(temp_file, update_file_tempfolder, encoding))
							{
								try
								{
									// Copies the unpacked tree over the application folder,
									// overwriting existing files.
									MainContent.CopyTo(new System.IO.DirectoryInfo(update_file_tempfolder), binaryPath, true);

									if (File.Exists(temp_file))
									{
										File.Delete(temp_file);
									}

									//압축을 푼 폴더를 삭제한다
									if (System.IO.Directory.Exists(update_file_tempfolder))
									{
										APPManager.MainContent.DeleteDirectory(update_file_tempfolder);
									}

									// The current version is raised to the new one only after the
									// copy succeeds. The change is made in the loaded document and
									// written by the save step below.
									foreach (XmlNode node in xmlNodeList)
									{
										XmlAttributeCollection attributeCollection = node.Attributes;
										if (attributeCollection[0].Value == "UpdateManagerCurrVer")
										{
											attributeCollection[1].Value = update_manager_new_ver;
											xmlSave = true;
										}
									}

									//config 처리
									{
										// The Upt config name is tried first, with the Update name
										// as the fallback. The AppVersion setting's value is set
										// to the new version. Each file has its own try, so a bad
										// config file does not stop the other file or the save of
										// update.xml.
										string targetFiile = binaryPath + "UptI4Framework.exe.config";
										if (!System.IO.File.Exists(targetFiile))
										{
											targetFiile = binaryPath + "UpdateI4Framework.exe.config";
										}
										if (System.IO.File.Exists(targetFiile))
										{
											try
											{
												System.Xml.Linq.XDocument xdocument = System.Xml.Linq.XDocument.Load(targetFiile);
												System.Xml.Linq.XElement xProperty = (from element in xdocument.Descendants("setting")
																					  where (string)element.Attribute("name") == "AppVersion"
																					  select element).FirstOrDefault();
												if (xProperty != null)
												{
													xProperty.Element("value").Value = update_manager_new_ver;
													xdocument.Save(targetFiile);
												}
											}
											catch (Exception ex)
											{
												I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
											}
										}

										targetFiile = binaryPath + "UptI4Framework2.exe.config";
										if (!System.IO.File.Exists(targetFiile))
										{
											targetFiile = binaryPath + "UpdateI4Framework2.exe.config";
										}
										if (System.IO.File.Exists(targetFiile))
										{
											try
											{
												System.Xml.Linq.XDocument xdocument = System.Xml.Linq.XDocument.Load(targetFiile);
												System.Xml.Linq.XElement xProperty = (from element in xdocument.Descendants("setting")
																					  where (string)element.Attribute("name") == "AppVersion"
																					  select element).FirstOrDefault();
												if (xProperty != null)
												{
													xProperty.Element("value").Value = update_manager_new_ver;
													xdocument.Save(targetFiile);
												}
											}
											catch (Exception ex)
											{
												I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
											}
										}
									}
								}
								catch (Exception ex)
								{
									// If the copy fails, the zip and the unzip folder are removed
									// and xmlSave is normally still false, so the current version
									// stays as it was.
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
									if (File.Exists(temp_file))
									{
										File.Delete(temp_file);
									}
									if (System.IO.Directory.Exists(update_file_tempfolder))
									{
										MainContent.DeleteDirectory(update_file_tempfolder);
									}
								}
							}
							else
							{
								// A failed unzip discards the zip and the partial folder without
								// touching update.xml.
								if (File.Exists(temp_file))
								{
									File.Delete(temp_file);
								}
								if (System.IO.Directory.Exists(update_file_tempfolder))
								{
									MainContent.DeleteDirectory(update_file_tempfolder);
								}
							}
						}
						else
						{
							File.Delete(temp_file);
						}
					}
				}

				try
				{
					if (xmlSave)
					{
						// If the decrypted copy exists, the original file was encrypted. The
						// document is saved to that copy, encrypted back over update.xml, and the
						// copy is deleted. Errors here are swallowed.
						if (File.Exists(fileDecrypt))
						{
							System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
							Common.SetInit(fileInfo.Directory.FullName + @"\");

							xmlDoc.Save(fileDecrypt);
							Common.AesEncryptFile(fileDecrypt, file, Common.cryptoKey);
							File.Delete(fileDecrypt);
						}
						else
						{
							xmlDoc.Save(file);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
			}
			finally
			{
				// The lock is held only if AcquireWriterLock was reached, which does not happen
				// when update.xml was missing. A leftover decrypted copy is removed before the
				// lock is released.
				if (Common._readerWriterLock_updateXml.IsWriterLockHeld)
				{
					try
					{
						if (File.Exists(I4Framework.Prop.AppRootPath + @"update_decrypt.xml"))
						{
							File.Delete(I4Framework.Prop.AppRootPath + @"update_decrypt.xml");
						}
					}
					catch (Exception)
					{
					}
					Common._readerWriterLock_updateXml.ReleaseWriterLock();
				}
			}
		}
	}
}
