/*
 * Runs a differential update of an installed product once the page has loaded, and takes one of
 * two paths depending on whether AutoUpdateInfoList was set beforehand. With no list, the update
 * list comes over a pipe, the page waits on the process in UpdateModlueProcessId and shows the
 * agreement page, then adds PR contents and parent-linked fittings contents before installing.
 * With a list, a cloud-version warning and the agreement come first, then PR contents are merged
 * in and the install runs. Progress controls stay hidden until EnableInputCtrl(false) shows them,
 * and IsInstallNow reads the same progress-ring state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Diagnostics;
using InsMan;
using InsMan.Ctrl;
using InsMan.Cmn;
using MahApps.Metro.Controls.Dialogs;
using System.ComponentModel;

namespace InsMan.InsPage
{
	/// <summary>
	/// Interaction logic for Update.xaml
	/// </summary>
	public partial class Update : InstallPage
	{
		/// <summary>
		/// Read by LoadedProc for the logo, PR contents, license lookup and install, so it must be
		/// set before Loaded fires.
		/// </summary>
		public ProductShape UpdateProductShape { get; set; }

		public int UpdateModlueProcessId { get; set; }

		/// <summary>
		/// Null selects the pipe path in LoadedProc; otherwise it is used as input and then
		/// replaced by the list extended with PR contents.
		/// </summary>
		public List<InstallProduct> AutoUpdateInfoList { get; set; }

		private InstallProduct DownloadTreeInfo { get; set; }



		/// <summary>
		/// The logo shows ProductShape.Non until LoadedProc replaces the image with the one for
		/// UpdateProductShape.
		/// </summary>
		public Update()
		{
			InitializeComponent();
			InitProgressBar();
			Loaded += LoadedProc;
			cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
		}

		/// <summary>
		/// Each label is bound to its own LabelData, and all three progress controls start hidden
		/// until EnableInputCtrl(false) makes them visible.
		/// </summary>
		private void InitProgressBar()
		{
			ProgressText = new LabelData();
			progressInfo.DataContext = ProgressText;
			progressInfo.Visibility = Visibility.Hidden;

			PercentageText = new LabelData();
			PercentageInfo.DataContext = PercentageText;
			PercentageInfo.Visibility = Visibility.Hidden;

			progressBar.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// The leading space keeps links added one after another from running together.
		/// </summary>
		protected override void AddNewReleaseNoteLink(Hyperlink link)
		{
			releaseNoteTextBox.Inlines.Add(" ");
			releaseNoteTextBox.Inlines.Add(link);
		}

		/// <summary>
		/// Waits at most 5000 ms and returns whether or not the process has ended. An id with no
		/// running process makes GetProcessById throw ArgumentException, which the SystemException
		/// handler catches.
		/// </summary>
		private void WaitExitCheckUpdateModule(int updateProcessId)
		{
			try
			{
				Process process = Process.GetProcessById(updateProcessId);
				process.WaitForExit(5000);
				return;
			}
			catch (Win32Exception)
			{
				return;
			}
			catch (SystemException)
			{
				return;
			}
		}

		/// <summary>
		/// Keeps the DataIdShape of every entry whose parentLinkId is positive and equals the
		/// dataId of an installed product. For example, parentLinkId 12 with an installed dataId 12
		/// is kept, while parentLinkId 0 is skipped. Duplicates are not removed.
		/// </summary>
		private static void GetParentLinkDataIdList(out List<DataShape> addInstallDataShapeList, List<InstallProduct> allInstallDataList, List<InstallProduct> installedProductList)
		{
			addInstallDataShapeList = new List<DataShape>();

			List<DataShape> parentLinkIdList = new List<DataShape>();
			allInstallDataList.ForEach(
				delegate(InstallProduct d)
				{
					if ((0 >= d.parentLinkId) || !installedProductList.Exists(
						delegate(InstallProduct installedData)
						{
							return installedData.dataId == d.parentLinkId;
						}
						))
					{
						return;
					}
					parentLinkIdList.Add(d.DataIdShape);
				}
				);

			addInstallDataShapeList.AddRange(parentLinkIdList);
			return;
		}
		/// <summary>
		/// Returns null if the login info, the license list or the installed license id can't be
		/// loaded. It prefers the license whose id matches the installed one, and otherwise falls
		/// back to the first license whose ProductId matches the product's web shape.
		/// </summary>
		private static LiInfo GetLisenceInfo(ProductShape productShape, string installedPath)
		{
			string userName, passwd, remIndent;
			if (!WebLi.LoadLoginUserInfo(out userName, out passwd, out remIndent))
			{
				return null;
			}

			List<LiInfo> liInfoList = WebLi.GetAllInfo(userName, passwd);
			if (liInfoList == null)
			{
				return null;
			}

			int installedLicenseId;
			if (!Config.LoadInstalledLicenseId(out installedLicenseId,
												productShape, installedPath))
			{
				return null;
			}
			LiInfo licenseInfo = liInfoList.Find(li =>
				{
					return li.LicenseId == installedLicenseId;
				});
			if (licenseInfo == null)
			{
				licenseInfo = liInfoList.Find(li =>
				{
					return li.ProductId == Config.GetWebLiProductShape(productShape);
				});
			}

			return licenseInfo;
		}
		/// <summary>
		/// Returns false for an empty list.
		/// </summary>
		private static bool IsTateguTextureAll(List<InstallProduct> installContentsList)
		{
			foreach (var data in installContentsList)
			{
				// An As_Tx_Tategu_All entry decides whether manufacturer fittings content is added at
				// all.
				if (data.DataIdShape == DataShape.As_Tx_Tategu_All)
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Works only for ProductShape.As when the list contains As_Tx_Tategu_All. Downloads the
		/// config for the parent-linked data, stamps each entry with the install dir, product id
		/// and license id, strips incomplete paths, and appends the entries that still have Data.
		/// AddRange is the last step, so after any logged exception installContentsList is
		/// unchanged.
		/// </summary>
		private static void AddParentLinkDataIdInstallContentsList(
												ref List<InstallProduct> installContentsList,
												List<InstallProduct> allInstallDataList,
												ProductShape productShape)
		{
			try
			{
				Log.InstallStep("建具メーカーコンテンツ追加中...", false);
				if (productShape != ProductShape.As)
				{
					return;
				}

				if (!IsTateguTextureAll(installContentsList))
				{
					return;
				}

				// The list is non-empty here because IsTateguTextureAll has already found an
				// entry.
				string installedPath = installContentsList?.First()?.installTargetDir;
				List<InstallProduct> installedProductList;
				Config.LoadInstalledProductInfo(out installedProductList,
												installedPath, productShape, true);
				InstallProductConfig config = new InstallProductConfig();
				List<DataShape> parentLinkDataIdList;
				GetParentLinkDataIdList(out parentLinkDataIdList,
										allInstallDataList, installedProductList);
				List<InstallProduct> addContentsList =
					Json.ToInstallProductList(
						config.DonwloadTargetContentsUpdateConfig(parentLinkDataIdList));
				LiInfo licenseInfo = GetLisenceInfo(productShape, installedPath);
				addContentsList.ForEach(
					delegate (InstallProduct d)
					{
						d.installTargetDir = installedPath;
						d.productId = (int)productShape;
						// A missing license gives licenseId 0.
						d.licenseId = (licenseInfo == null) ? 0 : licenseInfo.LicenseId;
					});

				var checkDataList = new List<InstallProduct>();
				addContentsList.ForEach(
					delegate(InstallProduct d)
					{
						// Finds a Data entry that has a path with a missing local or remote side.
						// Incomplete paths are stripped only when such an entry exists.
						var errorPath = d.dataList.Find(
							delegate (Data data)
							{
								return (data.dataPath != null) && data.dataPath.Find(
									delegate (DataPath p)
									{
										return (p.localPath == null) ||
												(p.remotePath == null);
									}
									) != null;
							}
							);
						if (errorPath != null)
						{
							foreach (var data in d.dataList)
							{
								if (data.dataPath == null)
								{
									continue;
								}
								data.dataPath.RemoveAll(
									delegate (DataPath path)
									{
										return (path.localPath == null) ||
												(path.remotePath == null);
									}
									);
							}
						}
						// Only entries with an empty dataList are dropped. A Data whose paths were
						// all stripped still counts.
						if (0 >= d.dataList.Count)
						{
							return;
						}
						checkDataList.Add(d); 
					});
				installContentsList.AddRange(checkDataList);
			}
			catch (System.Exception e)
			{
				Log.InstallStep(e.Message, false);
			}
		}
		/// <summary>
		/// Both paths end in InstallAllDataTaskAsync in Update mode. A declined dialog or a pipe
		/// failure ends the page through OnOk with nothing installed.
		/// </summary>
		private async void LoadedProc(Object sender, RoutedEventArgs e)
		{
			image.Source = Install.GetLogoImage(UpdateProductShape);

			List<InstallProduct> updateInfoList;
			if (AutoUpdateInfoList == null)
			{
				EnableInputCtrl(false);
				// Input is re-enabled before OnOk so the page is not left looking busy.
				if (!Pipe.ReceiveUpdateInfo(out updateInfoList))
				{
					EnableInputCtrl(true);
					// OnOk is called and nothing further is done.
					OnOk();
					return;
				}
				WaitExitCheckUpdateModule(UpdateModlueProcessId);

				if (!Install.ShowPage(new CmnAgreement(), 480, 600))
				{
					EnableInputCtrl(true);
					OnOk();
					return;
				}

				string installedDirPath = updateInfoList?.First()?.installTargetDir;
				List<InstallProduct> prContentsList =
					await PRContents.GetInstallablePRContentsTaskAsync(
						UpdateProductShape, null,
						Config.LoadOptionType(UpdateProductShape), installedDirPath);
				PRContents.AddPRInstallContentsList(ref updateInfoList,
													prContentsList, true);

				var licenseInfo = GetLisenceInfo(UpdateProductShape, installedDirPath);
				var config = new InstallProductConfig();
				// The full product config is flattened into allInstallDataList, which is the
				// source for finding the parent-linked contents.
				InstallProduct allInstallData = await config.DownloadInstallConfigTaskAsync((int)UpdateProductShape, false);
				List<InstallProduct> allInstallDataList = new List<InstallProduct>();
				Install.GetInstallProductDataList(ref allInstallDataList, allInstallData, licenseInfo,
													installedDirPath, OptionInstall.Non);
				AddParentLinkDataIdInstallContentsList(ref updateInfoList,
														allInstallDataList,
														UpdateProductShape);

				Log.InstallStep(
					string.Format("{0}起動時の差分更新開始",
					Config.GetProductName(UpdateProductShape)), false);
				// For IxnerenDrive, As is updated in the same pass as well.
				var updateProductShapeList = new List<ProductShape>() { UpdateProductShape };
				// An IxnerenDrive update also updates As in the same pass.
				if (UpdateProductShape == ProductShape.IxnerenDrive)
				{
					updateProductShapeList.Add(ProductShape.As);
				}
				await InstallAllDataTaskAsync(
						updateProductShapeList, updateInfoList, null,
						InstallMode.Update, null, OptionInstall.Non);
			}
			else
			{
				// Only an exact true continues. Both false and null end the page.
				bool? rtn = true;
				rtn = Install.DispAsCloudVersionWarningPage(UpdateProductShape, AutoUpdateInfoList);
				if (rtn != true)
				{
					OnOk();
					return;
				}

				if ((rtn == true) && !Install.ShowPage(new CmnAgreement(), 480, 600))
				{
					OnOk();
					return;
				}

				// The copy means the PR merge does not alter the caller's list until the result is
				// assigned back.
				updateInfoList =
					new List<InstallProduct>(AutoUpdateInfoList);
				string installedDirPath = AutoUpdateInfoList?.First()?.installTargetDir;
				List<InstallProduct> prContentsList =
					await PRContents.GetInstallablePRContentsTaskAsync(
						UpdateProductShape, null,
						Config.LoadOptionType(UpdateProductShape), installedDirPath);
				PRContents.AddPRInstallContentsList(ref updateInfoList,
													prContentsList, true);
				AutoUpdateInfoList = updateInfoList;

				await InstallAllDataTaskAsync(
						new List<ProductShape>() { UpdateProductShape },
						AutoUpdateInfoList, null, InstallMode.Update, null, OptionInstall.Non);
			}
		}
		/// <summary>
		/// false shows the ring, the indeterminate bar and the progress labels, and true hides
		/// them. The base class is called last.
		/// </summary>
		public override void EnableInputCtrl(bool enable)
		{
			progRing.IsActive = !enable;
			progressBar.IsIndeterminate = !enable;
			CtrlEffect(enable);
			progressInfo.Visibility = (enable) ? Visibility.Hidden : Visibility.Visible;
			PercentageInfo.Visibility = (enable) ? Visibility.Hidden : Visibility.Visible;
			progressBar.Visibility = (enable) ? Visibility.Hidden : Visibility.Visible;
			base.EnableInputCtrl(enable);
		}
		/// <summary>
		/// Busy means between EnableInputCtrl(false) and EnableInputCtrl(true), since only that
		/// method toggles the ring.
		/// </summary>
		public override bool IsInstallNow()
		{
			return progRing.IsActive;
		}

		private static LiInfo GetLicenseInfo(ProductShape productShape, string installedDir)
		{
			string userName, passwd, remIndent;
			if (!WebLi.LoadLoginUserInfo(out userName,
											out passwd, out remIndent))
			{
				return null;
			}
			List<LiInfo> infoList = WebLi.GetAllInfo(userName, passwd);
			if (infoList == null)
			{
				return null;
			}
			return Config.GetInstalledLicense(productShape, infoList, installedDir);
		}
	}
}
