/*
 * Holds the English default texts for the launcher's user-interface messages, registers each under
 * a key in the shared cLocalization table and exposes one read-only property per text that looks
 * the key up again. The static constructor fills the private fields and then calls Initialize,
 * which copies every field into the table through cLocalization.Add. cLocalization.FileLoad clears
 * the table and calls Initialize again before reading language files, so these defaults are
 * re-seeded as a base and the files then overwrite matching keys. Because lookups happen on each
 * property access, a reload changes what the properties return without any refresh step here.
 */
using System;
using System.Runtime.InteropServices;

namespace Hosting
{
	/// <summary>
	/// ComVisible(false) keeps this class out of COM type export, so only managed code reaches it.
	/// </summary>
	[ComVisible(false)]
	public static class cLocalizationTable
	{
		#region private definition

		/// <summary>
		/// Each field holds one English default and is assigned only in the static constructor.
		/// Once a language file overwrites a key, the text shown at run time comes from the shared
		/// table, not from the field.
		/// </summary>
		static string sGameLauncher;

		static string sScanning;
		static string sDecompressing;
		static string sApplyFailed;
		static string sDownloading;

		/// <summary>
		/// These keys are looked up independently of the status words above. Nothing links
		/// "Downloading" to "file download failed" except the calling code.
		/// </summary>
		static string sDownloadFailed;
		static string sDecompressFailed;

		static string sCheckFailed;
		static string sERROR;
		static string sOutOfDiskSpace;

		static string sLauncherScanFailed;
		static string sLauncherManifestDownloadFailed;
		static string sLauncherManifestSignatureIsInvalid;
		static string sLauncherManifestVersionIsInvalid;
		static string sLauncherManifestIsInvalid;

		static string sClientManifestSignatureIsInvalid;
		static string sClientManifestVersionIsInvalid;
		static string sClientManifestIsInvalid;
		static string sClientScanFailed;
		static string sClientManifestDownloadFailed;

		static string sBackgroundManifestSignatureIsInvalid;
		static string sBackgroundManifestVersionIsInvalid;
		static string sBackgroundPatchAvailable;
		static string sBackgroundManifestDownloadFailed;
		static string sBackgroundLocalManifestLoadFailed;
		static string sBackgroundManifestIsInvalid;

		static string sInstalling;
		static string sDone;
		static string sBackgroundPatchDownloadComplete;
		static string sCannotContinueDueToTheFollowingError;

		/// <summary>
		/// Singular and plural are separate keys, and no getter here chooses between them, so the
		/// caller must pick sMinute or sMinutes from its own count.
		/// </summary>
		static string sMinutes;
		static string sDays;
		static string sMinute;
		static string sUnknown;
		static string sTime;
		static string sRemaining;

		static string sComplete;

		static string sFailedToStart;
		static string sFileNotFound;
		/// <summary>
		/// The lookup key for this text is the field name itself. AddDic only swaps spaces and
		/// upper-cases, and a Dictionary key has no length limit, so a long name works like a short
		/// one.
		/// </summary>
		static string sToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience;
		static string sARebootIsRequiredInOrderToContinue;
		static string sPleaseRerunTheLauncherAfterRebooting;
		static string sOperatingSystemUnsupported;

		/// <summary>
		/// These are lower-case fragments without a subject. The getters return them as stored and
		/// do no joining here.
		/// </summary>
		static string sIsAvailable;
		static string sIsRequired;

		static string sOK;
		static string sCancel;
		static string sAbort;
		static string sRetry;
		static string sIgnore;
		static string sRebootNow;
		static string sRebootLater;

		static string sToolTipOption;
		static string sToolTipLanguage;
		static string sToolTipRepair;

		static string sPatchServerISOffline;

		static string sSpeed;

		/// <summary>
		/// Six names are seeded regardless of which language folders exist on disk. A missing
		/// folder leaves its name entry in the table anyway.
		/// </summary>
		static string sEnglish;
		static string sFrench;
		static string sGerman;
		static string sItalian;
		static string sRussian;
		static string sSpanish;

		static string sCleaningUpOldFiles;

		/// <summary>
		/// Underscores in this key are kept by normalisation. A lookup with spaces in their place
		/// is turned into underscores first, so Get("sMsgBox Invalid command line parameters")
		/// reaches the same "SMSGBOXINVALID_COMMAND_LINE_PARAMETERS" slot.
		/// </summary>
		static string sMsgBoxInvalid_command_line_parameters;
		static string sReporter;
		static string sTitle;
		static string sfrmReport_lblTitle;
		static string sfrmReport_lblLowerDesc;
		static string sfrmReport_linkViewData;
		static string sfrmReport_label1;
		static string sfrmReport_label2;
		static string sSendReportProgress1;
		static string sSendReportProgress2;
		static string sSendReportProgress3;
		static string sSendReportProgress4;
		static string sMsgBoxUnable_to_delete;
		static string sMsgBoxUnable_to_create;

		#endregion

		/// <summary>
		/// Runs once on first use of this class and seeds the shared table with the English
		/// defaults. A reload later copies these into the old table, so they become the English
		/// side that ExchangeWords swaps against.
		/// </summary>
		static cLocalizationTable()
		{
			// These assignments fill only the private fields. Nothing reaches the shared table
			// until the Initialize call at the end of this constructor.
			sGameLauncher = "STFU Launcher";

			sScanning = "Scanning";
			sDecompressing = "Decompressing";
			sApplyFailed = "apply failed";
			sDownloading = "Downloading";

			sDownloadFailed = "file download failed";
			sDecompressFailed = "decompress failed";

			sCheckFailed = "check failed";
			sERROR = "ERROR";
			sOutOfDiskSpace = "Not enough free disk space";

			sLauncherScanFailed = "Launcher scan failed";
			sLauncherManifestDownloadFailed = "Launcher manifest download failed";
			sLauncherManifestSignatureIsInvalid = "Launcher manifest signature is invalid";
			sLauncherManifestVersionIsInvalid = "Launcher manifest version is invalid";
			sLauncherManifestIsInvalid = "Launcher manifest is invalid";

			sClientManifestSignatureIsInvalid = "Client manifest signature is invalid";
			sClientManifestVersionIsInvalid = "Client manifest version is invalid";
			sClientManifestIsInvalid = "Client manifest is invalid";
			sClientScanFailed = "Client scan failed";
			sClientManifestDownloadFailed = "Client manifest download failed";

			sBackgroundManifestSignatureIsInvalid = "Background manifest signature is invalid";
			sBackgroundManifestVersionIsInvalid = "Background manifest version is invalid";
			sBackgroundPatchAvailable = "Background patch available";
			sBackgroundManifestDownloadFailed = "Background manifest download failed";
			sBackgroundLocalManifestLoadFailed = "Background local manifest load failed";
			sBackgroundManifestIsInvalid = "Background manifest is invalid";

			sInstalling = "Installing";
			sDone = "Done";
			sBackgroundPatchDownloadComplete = "Background patch download complete";
			// This text starts in lower case, so it reads as the second half of a sentence built
			// by the caller.
			sCannotContinueDueToTheFollowingError = "cannot continue due to the following error";

			sMinutes = "minutes";
			sDays = "days";
			sMinute = "minute";
			sUnknown = "Unknown";
			sTime = "Time";
			sRemaining = "Remaining";

			sComplete = "Complete";

			sFailedToStart = "Failed to start";
			sFileNotFound = "File not found";
			sToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience =
				"To run the game you must be logged in with Administrator rights. We apologize for any inconvenience";
			sARebootIsRequiredInOrderToContinue = "A reboot is required in order to continue";
			sPleaseRerunTheLauncherAfterRebooting = "Please rerun the Launcher after rebooting";
			sOperatingSystemUnsupported = "Unsupported Operating System: APB Reloaded requires a 64-bit OS to run (Windows Vista or later)";

			sIsAvailable = "is available";
			sIsRequired = "is required";

			sOK = "OK";
			sCancel = "Cancel";
			sAbort = "Abort";
			sRetry = "Retry";
			sIgnore = "Ignore";
			sRebootNow = "Reboot Now";
			sRebootLater = "Reboot Later";

			sToolTipOption = "Show/hide options";
			sToolTipLanguage = "Select language";
			sToolTipRepair = "Repair files";

			sPatchServerISOffline = "Patch server is currently offline";

			sSpeed = "Speed";

			sEnglish = "English";
			sFrench = "French";
			sGerman = "German";
			sItalian = "Italian";
			sRussian = "Russian";
			sSpanish = "Spanish";

			sCleaningUpOldFiles = "Cleaning up old files";

			sMsgBoxInvalid_command_line_parameters = "Invalid command line parameters.";
			sReporter = "STFU Bug Reporter";
			sTitle = "STFU Error Report";
			sfrmReport_lblTitle = "STFU has encountered a problem. We are sorry for the inconvenience.";
			sfrmReport_lblLowerDesc = "Please tell us about this problem. We have created an error report that you can send to help us improve STFU. We will treat this report as confidential and anonymous.";
			sfrmReport_linkViewData = "Click here";
			sfrmReport_label1 = "to see what data this error report contains.";
			sfrmReport_label2 = "What were you doing when the problem happened?";
			sSendReportProgress1 = "Preparing the report";
			sSendReportProgress2 = "Compressing the attached files";
			sSendReportProgress3 = "Sending the report";
			sSendReportProgress4 = "Waiting for the server's answer";
			// Both defaults end with a space, so a name appended directly reads correctly, for
			// example "Unable to delete " plus a path gives "Unable to delete " followed by that
			// path with one space between.
			sMsgBoxUnable_to_delete = "Unable to delete ";
			sMsgBoxUnable_to_create = "Unable to create ";

			// Initialize must come last. Static string fields start as null, so calling it earlier
			// would store null texts for every field not yet assigned.
			cLocalizationTable.Initialize();
		}

		/// <summary>
		/// The Add keys must match the strings used by the property getters exactly, apart from
		/// case and spaces. If a key is renamed in one place only, the getter falls back to showing
		/// the raw key text.
		/// </summary>
		public static void Initialize()
		{
			// Add passes through AddDic, which catches and logs its own exceptions. A failing key
			// therefore does not stop the later keys from being added.
			try
			{
				// Each Add overwrites whatever sits under the normalised key, here
				// "SGAMELAUNCHER". Calling Initialize on a filled table resets these keys to
				// English and leaves any extra keys from a language file in place.
				cLocalization.Add("sGameLauncher", sGameLauncher);
				cLocalization.Add("sScanning", sScanning);
				cLocalization.Add("sDecompressing", sDecompressing);
				cLocalization.Add("sApplyFailed", sApplyFailed);
				cLocalization.Add("sDownloading", sDownloading);
				cLocalization.Add("sDownloadFailed", sDownloadFailed);
				cLocalization.Add("sCheckFailed", sCheckFailed);
				cLocalization.Add("sERROR", sERROR);
				cLocalization.Add("sOutOfDiskSpace", sOutOfDiskSpace);
				cLocalization.Add("sLauncherScanFailed", sLauncherScanFailed);
				cLocalization.Add("sLauncherManifestDownloadFailed", sLauncherManifestDownloadFailed);
				cLocalization.Add("sLauncherManifestSignatureIsInvalid", sLauncherManifestSignatureIsInvalid);
				cLocalization.Add("sLauncherManifestVersionIsInvalid", sLauncherManifestVersionIsInvalid);
				cLocalization.Add("sLauncherManifestIsInvalid", sLauncherManifestIsInvalid);
				cLocalization.Add("sClientManifestSignatureIsInvalid", sClientManifestSignatureIsInvalid);
				cLocalization.Add("sClientManifestVersionIsInvalid", sClientManifestVersionIsInvalid);
				cLocalization.Add("sClientManifestIsInvalid", sClientManifestIsInvalid);
				cLocalization.Add("sClientScanFailed", sClientScanFailed);
				cLocalization.Add("sClientManifestDownloadFailed", sClientManifestDownloadFailed);
				cLocalization.Add("sBackgroundManifestSignatureIsInvalid", sBackgroundManifestSignatureIsInvalid);
				cLocalization.Add("sBackgroundManifestVersionIsInvalid", sBackgroundManifestVersionIsInvalid);
				cLocalization.Add("sBackgroundPatchAvailable", sBackgroundPatchAvailable);
				// This key is registered out of its field order. Only the key spelling matters
				// here, not the order.
				cLocalization.Add("sDecompressFailed", sDecompressFailed);
				cLocalization.Add("sBackgroundManifestDownloadFailed", sBackgroundManifestDownloadFailed);
				cLocalization.Add("sBackgroundLocalManifestLoadFailed", sBackgroundLocalManifestLoadFailed);
				cLocalization.Add("sBackgroundManifestIsInvalid", sBackgroundManifestIsInvalid);
				cLocalization.Add("sInstalling", sInstalling);
				cLocalization.Add("sDone", sDone);
				cLocalization.Add("sBackgroundPatchDownloadComplete", sBackgroundPatchDownloadComplete);
				cLocalization.Add("sCannotContinueDueToTheFollowingError", sCannotContinueDueToTheFollowingError);
				// Keys are normalised before storage, so "sMinutes" becomes "SMINUTES". A file
				// attribute spelt SMINUTES or sminutes overwrites this same entry.
				cLocalization.Add("sMinutes", sMinutes);
				cLocalization.Add("sDays", sDays);
				cLocalization.Add("sMinute", sMinute);
				cLocalization.Add("sUnknown", sUnknown);
				cLocalization.Add("sTime", sTime);
				cLocalization.Add("sRemaining", sRemaining);
				cLocalization.Add("sComplete", sComplete);
				cLocalization.Add("sFailedToStart", sFailedToStart);
				cLocalization.Add("sFileNotFound", sFileNotFound);
				// The default text already ends with a full stop, and the getter adds one more.
				cLocalization.Add("sToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience", sToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience);
				cLocalization.Add("sARebootIsRequiredInOrderToContinue", sARebootIsRequiredInOrderToContinue);
				cLocalization.Add("sPleaseRerunTheLauncherAfterRebooting", sPleaseRerunTheLauncherAfterRebooting);
				// The default text already ends with a full stop, and the getter adds a second
				// one.
				cLocalization.Add("sOperatingSystemUnsupported", sOperatingSystemUnsupported);
				cLocalization.Add("sIsAvailable", sIsAvailable);
				cLocalization.Add("sIsRequired", sIsRequired);
				// "sOK" is stored as "SOK". A language file attribute named SOK replaces this
				// value, and the OK getter then returns the translated text.
				cLocalization.Add("sOK", sOK);
				cLocalization.Add("sCancel", sCancel);
				cLocalization.Add("sAbort", sAbort);
				cLocalization.Add("sRetry", sRetry);
				cLocalization.Add("sIgnore", sIgnore);
				cLocalization.Add("sRebootNow", sRebootNow);
				cLocalization.Add("sRebootLater", sRebootLater);
				cLocalization.Add("sToolTipOption", sToolTipOption);
				cLocalization.Add("sToolTipLanguage", sToolTipLanguage);
				cLocalization.Add("sToolTipRepair", sToolTipRepair);
				// The stored key is "SPATCHSERVERISOFFLINE", so the mixed capitals in this name
				// have no effect on matching.
				cLocalization.Add("sPatchServerISOffline", sPatchServerISOffline);
				cLocalization.Add("sSpeed", sSpeed);
				cLocalization.Add("sEnglish", sEnglish);
				cLocalization.Add("sFrench", sFrench);
				cLocalization.Add("sGerman", sGerman);
				cLocalization.Add("sItalian", sItalian);
				cLocalization.Add("sRussian", sRussian);
				cLocalization.Add("sSpanish", sSpanish);
				cLocalization.Add("sCleaningUpOldFiles", sCleaningUpOldFiles);
				cLocalization.Add("sMsgBoxInvalid_command_line_parameters", sMsgBoxInvalid_command_line_parameters);
				cLocalization.Add("sReporter", sReporter);
				cLocalization.Add("sTitle", sTitle);
				cLocalization.Add("sfrmReport_lblTitle", sfrmReport_lblTitle);
				cLocalization.Add("sfrmReport_lblLowerDesc", sfrmReport_lblLowerDesc);
				cLocalization.Add("sfrmReport_linkViewData", sfrmReport_linkViewData);
				cLocalization.Add("sfrmReport_label1", sfrmReport_label1);
				cLocalization.Add("sfrmReport_label2", sfrmReport_label2);
				cLocalization.Add("sSendReportProgress1", sSendReportProgress1);
				cLocalization.Add("sSendReportProgress2", sSendReportProgress2);
				cLocalization.Add("sSendReportProgress3", sSendReportProgress3);
				cLocalization.Add("sSendReportProgress4", sSendReportProgress4);
				cLocalization.Add("sMsgBoxUnable_to_delete", sMsgBoxUnable_to_delete);
				cLocalization.Add("sMsgBoxUnable_to_create", sMsgBoxUnable_to_create);
			}
			catch(Exception exception)
			{
				// A failure is only logged. Keys added before the exception stay in the table, and
				// the getters for any later keys fall back to their key names.
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// Every getter goes through cLocalization.Get, so it never returns null. A missing entry
		/// returns the key name itself.
		/// </summary>
		public static string GameLauncher
		{
			// The lookup runs on every access rather than being cached. After
			// cLocalization.FileLoad, this same property returns the newly loaded text.
			get { return cLocalization.Get("sGameLauncher"); }
		}

		public static string Scanning
		{
			get { return cLocalization.Get("sScanning"); }
		}

		public static string Decompressing
		{
			get { return cLocalization.Get("sDecompressing"); }
		}

		public static string ApplyFailed
		{
			get { return cLocalization.Get("sApplyFailed"); }
		}

		public static string Downloading
		{
			get { return cLocalization.Get("sDownloading"); }
		}

		public static string DownloadFailed
		{
			get { return cLocalization.Get("sDownloadFailed"); }
		}

		public static string DecompressFailed
		{
			// The lookup is by key name only, so the position at which Initialize registered this
			// key does not affect what is returned.
			get { return cLocalization.Get("sDecompressFailed"); }
		}

		public static string CheckFailed
		{
			get { return cLocalization.Get("sCheckFailed"); }
		}

		public static string ERROR
		{
			// "sERROR" normalises to "SERROR", the same slot that a file attribute named serror or
			// SERROR would fill.
			get { return cLocalization.Get("sERROR"); }
		}

		public static string OutOfDiskSpace
		{
			get { return cLocalization.Get("sOutOfDiskSpace"); }
		}

		public static string LauncherScanFailed
		{
			get { return cLocalization.Get("sLauncherScanFailed"); }
		}

		public static string LauncherManifestDownloadFailed
		{
			get { return cLocalization.Get("sLauncherManifestDownloadFailed"); }
		}

		public static string LauncherManifestSignatureIsInvalid
		{
			get { return cLocalization.Get("sLauncherManifestSignatureIsInvalid"); }
		}

		public static string LauncherManifestVersionIsInvalid
		{
			get { return cLocalization.Get("sLauncherManifestVersionIsInvalid"); }
		}

		public static string LauncherManifestIsInvalid
		{
			get { return cLocalization.Get("sLauncherManifestIsInvalid"); }
		}

		public static string ClientManifestSignatureIsInvalid
		{
			get { return cLocalization.Get("sClientManifestSignatureIsInvalid"); }
		}

		public static string ClientManifestVersionIsInvalid
		{
			get { return cLocalization.Get("sClientManifestVersionIsInvalid"); }
		}

		public static string ClientManifestIsInvalid
		{
			get { return cLocalization.Get("sClientManifestIsInvalid"); }
		}

		public static string ClientScanFailed
		{
			get { return cLocalization.Get("sClientScanFailed"); }
		}

		public static string ClientManifestDownloadFailed
		{
			get { return cLocalization.Get("sClientManifestDownloadFailed"); }
		}

		public static string BackgroundManifestSignatureIsInvalid
		{
			get { return cLocalization.Get("sBackgroundManifestSignatureIsInvalid"); }
		}

		public static string BackgroundManifestVersionIsInvalid
		{
			get { return cLocalization.Get("sBackgroundManifestVersionIsInvalid"); }
		}

		public static string BackgroundPatchAvailable
		{
			get { return cLocalization.Get("sBackgroundPatchAvailable"); }
		}

		public static string BackgroundManifestDownloadFailed
		{
			get { return cLocalization.Get("sBackgroundManifestDownloadFailed"); }
		}

		public static string BackgroundLocalManifestLoadFailed
		{
			get { return cLocalization.Get("sBackgroundLocalManifestLoadFailed"); }
		}

		public static string BackgroundManifestIsInvalid
		{
			get { return cLocalization.Get("sBackgroundManifestIsInvalid"); }
		}

		public static string Installing
		{
			get { return cLocalization.Get("sInstalling"); }
		}

		public static string Done
		{
			get { return cLocalization.Get("sDone"); }
		}

		public static string BackgroundPatchDownloadComplete
		{
			get { return cLocalization.Get("sBackgroundPatchDownloadComplete"); }
		}

		public static string CannotContinueDueToTheFollowingError
		{
			get { return cLocalization.Get("sCannotContinueDueToTheFollowingError"); }
		}

		public static string Minutes
		{
			// This getter and Minute read different keys. A language file that supplies only one
			// of them leaves the other at its English default.
			get { return cLocalization.Get("sMinutes"); }
		}

		public static string Days
		{
			get { return cLocalization.Get("sDays"); }
		}

		public static string Minute
		{
			get { return cLocalization.Get("sMinute"); }
		}

		public static string Unknown
		{
			get { return cLocalization.Get("sUnknown"); }
		}

		public static string Time
		{
			get { return cLocalization.Get("sTime"); }
		}

		public static string Remaining
		{
			get { return cLocalization.Get("sRemaining"); }
		}

		public static string Complete
		{
			get { return cLocalization.Get("sComplete"); }
		}

		public static string FailedToStart
		{
			get { return cLocalization.Get("sFailedToStart"); }
		}

		public static string FileNotFound
		{
			// The value is returned as looked up, with no punctuation added, unlike the four
			// sentence getters further down.
			get {	return cLocalization.Get("sFileNotFound"); }
		}

		/// <summary>
		/// These four getters add a full stop to whatever the table holds. Translation files should
		/// therefore leave out final punctuation to avoid doubling it.
		/// </summary>
		public static string ToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience
		{
			// When the key is absent, Get returns the key text itself, and the full stop is still
			// added. The result is then the raw key name followed by ".".
			get { return cLocalization.Get("sToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience") + "."; }
		}

		public static string ARebootIsRequiredInOrderToContinue
		{
			// Only the looked-up text gets the full stop. A caller joining this with another
			// sentence must supply its own spacing.
			get { return cLocalization.Get("sARebootIsRequiredInOrderToContinue") + "."; }
		}

		public static string PleaseRerunTheLauncherAfterRebooting
		{
			get { return cLocalization.Get("sPleaseRerunTheLauncherAfterRebooting") + "."; }
		}

		public static string OperatingSystemUnsupported
		{
			get { return cLocalization.Get("sOperatingSystemUnsupported") + "."; }
		}

		public static string IsAvailable
		{
			// Returned in lower case with no leading space. The caller must add a space when it
			// places this after a name.
			get { return cLocalization.Get("sIsAvailable"); }
		}

		public static string IsRequired
		{
			get { return cLocalization.Get("sIsRequired"); }
		}

		public static string OK
		{
			get { return cLocalization.Get("sOK"); }
		}

		public static string Cancel
		{
			get { return cLocalization.Get("sCancel"); }
		}

		public static string Abort
		{
			get { return cLocalization.Get("sAbort"); }
		}

		public static string Retry
		{
			get { return cLocalization.Get("sRetry"); }
		}

		public static string Ignore
		{
			get { return cLocalization.Get("sIgnore"); }
		}

		public static string RebootNow
		{
			// The default is two words with a space, but the key has none. The space lives only in
			// the value, so it does not change the stored key.
			get { return cLocalization.Get("sRebootNow"); }
		}

		public static string RebootLater
		{
			get { return cLocalization.Get("sRebootLater"); }
		}

		public static string ToolTipOption
		{
			get { return cLocalization.Get("sToolTipOption"); }
		}

		public static string ToolTipLanguage
		{
			get { return cLocalization.Get("sToolTipLanguage"); }
		}

		public static string ToolTipRepair
		{
			get { return cLocalization.Get("sToolTipRepair"); }
		}

		public static string PatchServerISOffline
		{
			get { return cLocalization.Get("sPatchServerISOffline"); }
		}

		public static string Speed
		{
			get { return cLocalization.Get("sSpeed"); }
		}

		/// <summary>
		/// The language-name texts are display labels only. Which languages can actually be picked
		/// depends on the folders found and on IsSupportedLanguage.
		/// </summary>
		public static string English
		{
			// This reads the label text under "SENGLISH", not the list of registered languages.
			// cLocalization.GetLanguage is the lookup that returns language folder names.
			get { return cLocalization.Get("sEnglish"); }
		}

		public static string French
		{
			get { return cLocalization.Get("sFrench"); }
		}

		public static string German
		{
			get { return cLocalization.Get("sGerman"); }
		}

		public static string Italian
		{
			get { return cLocalization.Get("sItalian"); }
		}

		public static string Russian
		{
			get { return cLocalization.Get("sRussian"); }
		}

		public static string Spanish
		{
			get { return cLocalization.Get("sSpanish"); }
		}

		public static string CleaningUpOldFiles
		{
			get { return cLocalization.Get("sCleaningUpOldFiles"); }
		}
		public static string MsgBoxInvalid_command_line_parameters
		{
			// The default ends with a full stop of its own, and this getter adds nothing, so the
			// text is shown exactly as stored or translated.
			get { return cLocalization.Get("sMsgBoxInvalid_command_line_parameters"); }
		}

		public static string Reporter
		{
			// This key shares the table with the launcher texts. A language file that sets
			// SREPORTER changes this label as well.
			get { return cLocalization.Get("sReporter"); }
		}

		public static string Title
		{
			// "sTitle" is a short, generic key. Any language file attribute named STITLE
			// overwrites it, whichever screen that file was written for.
			get { return cLocalization.Get("sTitle"); }
		}

		public static string frmReport_lblTitle
		{
			// The key keeps the form and control prefix and is stored as "SFRMREPORT_LBLTITLE".
			// The underscore survives normalisation unchanged.
			get { return cLocalization.Get("sfrmReport_lblTitle"); }
		}

		public static string frmReport_lblLowerDesc
		{
			get { return cLocalization.Get("sfrmReport_lblLowerDesc"); }
		}

		public static string frmReport_linkViewData
		{
			get { return cLocalization.Get("sfrmReport_linkViewData"); }
		}

		public static string frmReport_label1
		{
			// label1 and label2 are separate keys with no shared sentence logic here. Each is
			// returned on its own.
			get { return cLocalization.Get("sfrmReport_label1"); }
		}

		public static string frmReport_label2
		{
			get { return cLocalization.Get("sfrmReport_label2"); }
		}

		public static string SendReportProgress1
		{
			// The four progress texts are separate keys numbered 1 to 4. No getter takes an index,
			// so each step reads its own property.
			get { return cLocalization.Get("sSendReportProgress1"); }
		}

		public static string SendReportProgress2
		{
			get { return cLocalization.Get("sSendReportProgress2"); }
		}

		public static string SendReportProgress3
		{
			get { return cLocalization.Get("sSendReportProgress3"); }
		}

		public static string SendReportProgress4
		{
			get { return cLocalization.Get("sSendReportProgress4"); }
		}

		public static string MsgBoxUnable_to_delete
		{
			// The trailing space from the default is kept unless a translation drops it. In that
			// case the appended name runs straight on without a gap.
			get { return cLocalization.Get("sMsgBoxUnable_to_delete"); }
		}

		public static string MsgBoxUnable_to_create
		{
			// A missing key returns the raw name "sMsgBoxUnable_to_create" with no trailing space.
			// Any name the caller appends then joins it directly.
			get { return cLocalization.Get("sMsgBoxUnable_to_create"); }
		}
	}
}
