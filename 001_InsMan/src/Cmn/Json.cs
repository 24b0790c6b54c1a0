/*
 * Converts between the program's data objects and JSON text using Newtonsoft.Json. The
 * Make…PostData methods build request bodies, either a JSON array of id strings or a flat object
 * whose values are all strings. The To… methods parse JSON into typed objects, and the …ToString
 * methods write indented JSON for the same types, so one of them can read back text its partner
 * wrote. The class holds no state, and each call stands alone.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace InsMan.Cmn
{
	using System.Collections.Generic;
	using System.Linq;

	public static class Json
	{
		/// <summary>
		/// Collects each product's dataId as a string, so ids 3 and 7 become the JSON array
		/// ["3","7"]; an empty list gives [].
		/// </summary>
		public static string MakeUpdateConfigPostData(List<InstallProduct> productList)
		{
			List<string> dataIdList = new List<string>();

			foreach (var prodcut in productList)
			{
				dataIdList.Add(prodcut.dataId.ToString());
			}

			return JsonConvert.SerializeObject(dataIdList);
		}

		/// <summary>
		/// Gives the same array shape as the InstallProduct overload, built with LINQ from each
		/// PRData's dataId.
		/// </summary>
		public static string MakeUpdateConfigPostData(List<PRData> productList)
		{
			return JsonConvert.SerializeObject(productList.Select(d => d.dataId.ToString()).ToList());
		}

		public static string MakeUpdateConfigPostData(List<DataShape> dataShapeList)
		{
			// Sends each DataShape as its underlying integer in string form, so a member with
			// value 2 is written as "2" rather than by its name.
			return JsonConvert.SerializeObject(dataShapeList.Select(d => ((int)d).ToString()).ToList());
		}

		/// <summary>
		/// Produces a one-key object such as {"productId":"5"}; the id is sent as a string, not as
		/// a JSON number.
		/// </summary>
		public static string MakeDownloadConfigPostData(int productId)
		{
			var data = new Dictionary<string, string>()
			{
				{"productId", productId.ToString()}
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string MakeOwnUpdatePostData(int installerId)
		{
			var data = new Dictionary<string, string>()
			{
				{"installerId", installerId.ToString()}
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// Both keys are always present; a null ver is written as JSON null.
		/// </summary>
		public static string MakeInstallationPostData(int productId, string ver)
		{
			var data = new Dictionary<string, string>()
			{
				{ "productId", productId.ToString() },
				{ "ver", ver }
			};

			return JsonConvert.SerializeObject(data);
		}

		public static string MakeNewFeatureNotePostData(ProductShape shape)
		{
			// The ProductShape value goes under the productId key as its integer in string form.
			var data = new Dictionary<string, string>() { {"productId", ((int)shape).ToString() } };

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// Key names differ from the parameters: id goes under dealer_id and companyName under
		/// dealer_name.
		/// </summary>
		public static string MakeRegistCompanyInfoPostData(string id, string password, string companyName)
		{
			var data = new Dictionary<string, string>()
			{
				{ "dealer_id",id },
				{ "password", password },
				{ "dealer_name", companyName }
			};

			return JsonConvert.SerializeObject(data);
		}

		public static EmbeddedData ToEmbedded(string json)
		{
			return JsonConvert.DeserializeObject<EmbeddedData>(json);
		}

		public static string EmbeddedToString(EmbeddedData embedded)
		{
			// Indented output spreads the JSON over several lines, and ToEmbedded reads it back
			// with the same content.
			return JsonConvert.SerializeObject(embedded, Formatting.Indented);
		}

		public static InstallProduct ToInstallProduct( string json)
		{
			return JsonConvert.DeserializeObject<InstallProduct>(json);
		}

		/// <summary>
		/// 自身アップデートデータを取得
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public static UpdateInfo ToUpdateInfo(string json)
		{
			return JsonConvert.DeserializeObject<UpdateInfo>(json);
		}

		/// <summary>
		/// 自身アップデートデータを文字列に変換
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public static string UpdateInfoToString(UpdateInfo info)
		{
			return JsonConvert.SerializeObject(info, Formatting.Indented);
		}

		public static string InstallProductListToStirng(List<InstallProduct> list)
		{
			return JsonConvert.SerializeObject(list, Formatting.Indented);
		}

		public static List<InstallProduct> ToInstallProductList(string json)
		{
			// Null or empty input returns null instead of being parsed, so callers must check the
			// result for null.
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}

			return JsonConvert.DeserializeObject<List<InstallProduct>>(json);
		}

		public static string LocalInstallDataToString(List<LocalInstallData> data)
		{
			return JsonConvert.SerializeObject(data, Formatting.Indented);
		}

		public static List<LocalInstallData> ToLocalInstallData(string json)
		{
			// Follows the same null-on-empty rule as ToInstallProductList.
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}

			return JsonConvert.DeserializeObject<List<LocalInstallData>>(json);
		}

		public static InstallerUpdate ToInstallerUpdate( string json)
		{
			return JsonConvert.DeserializeObject<InstallerUpdate>(json);
		}

		public static InstallationConfig ToInstallationConfig(string json)
		{
			return JsonConvert.DeserializeObject<InstallationConfig>(json);
		}

		public static MaintenanceInfo ToMaintenanceInfo(string json)
		{
			return JsonConvert.DeserializeObject<MaintenanceInfo>(json);
		}

		public static string MakeLogPostData(LogData data)
		{
			var setting = new JsonSerializerSettings();
			setting.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
			setting.Formatting = Formatting.Indented;
			

			return JsonConvert.SerializeObject(data, Formatting.Indented);
		}

		/// <summary>
		/// Builds the same {"productId":"…"} object as MakeDownloadConfigPostData.
		/// </summary>
		public static string MakeUpdateModulePostData(int productId)
		{
			var data = new Dictionary<string, string>()
			{
				{ "productId", productId.ToString() }
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// The version text is sent unchanged under the client_ver key.
		/// </summary>
		public static string MakeIxnerenDrivePostSupportedAsVersionData(string ixnerenDriveVersionText)
		{
			var data = new Dictionary<string, string>()
			{
				{ "client_ver",ixnerenDriveVersionText }
			};

			return JsonConvert.SerializeObject(data);
		}

		public static UpdateModuleInfo ToUpdateModuleInfo(string json)
		{
			return JsonConvert.DeserializeObject<UpdateModuleInfo>(json);
		}

		public static LocalPaths ToLocalPaths(string json)
		{
			return JsonConvert.DeserializeObject<LocalPaths>(json);
		}

		public static string LocalPathsToString(LocalPaths paths)
		{
			return JsonConvert.SerializeObject(paths, Formatting.Indented);
		}
		
		public static List<ReleaseNoteData> ToReleaseNoteDataList(string json)
		{
			return JsonConvert.DeserializeObject<List<ReleaseNoteData>>(json);
		}

		public static List<NewFeatureNoteData> ToNewFeatureNoteDataList(string json)
		{
			return JsonConvert.DeserializeObject<List<NewFeatureNoteData>>(json);
		}

		/// <summary>
		/// Parses a single PRContentsData object, not a list.
		/// </summary>
		public static PRContentsData ToPRContentsDataList(string json)
		{
			return JsonConvert.DeserializeObject<PRContentsData>(json);
		}

		public static string ResumeDataToString(ResumeData data)
		{
			return JsonConvert.SerializeObject(data, Formatting.Indented);
		}
		
		public static ResumeData ToResumeData(string json)
		{
			return JsonConvert.DeserializeObject<ResumeData>(json);
		}

		public static IxnerenDriveSupportedInfo ToIxnerenDriveSupportedInfo(string json)
		{
			return JsonConvert.DeserializeObject<IxnerenDriveSupportedInfo>(json);
		}
	}
}
