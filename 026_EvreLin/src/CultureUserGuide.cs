/*
 * Builds the local file path of the per-language HTML user guide in the user's documents folder,
 * with an optional anchor for a UI page. The language comes from stringResources.Culture, not from
 * the current UI culture that GetCurrentCulture reports.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using EvreLin.Resources;

namespace EvreLin
{
	public class CultureUserGuide
	{
		public static string strEvreLin = @"\EvreLin\EvreLin.";
		public static string strHtm = ".htm";

		public static string GetCurrentCulture()
		{
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		}

		public static string GetLocalUGPath(int nPage)
		{
			string strUGPath = "";
			string strCurCulture = stringResources.Culture.TwoLetterISOLanguageName;
			// Chinese is split by full culture name: zh-TW becomes zh-CHT and zh-CN becomes
			// zh-CHS, while another zh culture such as zh-HK keeps its full name.
			if (strCurCulture.Equals("zh"))
			{
				strCurCulture = stringResources.Culture.Name;
				if (strCurCulture.Equals("zh-TW"))
				{
					strCurCulture = "zh-CHT";
				}
				else if (strCurCulture.Equals("zh-CN"))
				{
					strCurCulture = "zh-CHS";
				}
			}
			

			// For English this yields the documents path plus \EvreLin\EvreLin.en.htm.
			strUGPath += SystemFolderPath.getPath((int)SystemFolderPath.STLIST.MyDocuments);
			strUGPath += CultureUserGuide.strEvreLin; 
			strUGPath += strCurCulture;
			strUGPath += CultureUserGuide.strHtm;

			// An nPage matching none of these SyncUI values gets no anchor, so the guide opens at
			// its top.
			if (nPage == (int)EvreLinObj.SyncUI.MainUI)
			{
				strUGPath += "#MainUI_Contents";
			}
			else if (nPage == (int)EvreLinObj.SyncUI.Overview)
			{
				strUGPath += "#Overview_Contents" ;
			}
			else if (nPage == (int)EvreLinObj.SyncUI.Account)
			{
				strUGPath += "#Account_Contents" ;
			}
			else if (nPage == (int)EvreLinObj.SyncUI.DataType)
			{
				strUGPath += "#Datatype_Contents" ;
			}
			else if (nPage == (int)EvreLinObj.SyncUI.Preferences)
			{
				strUGPath += "#Preference_Contents" ;
			}

			return strUGPath;
			
		}
	}
}
