/*
 * A debug test harness for the launcher. MainTest takes a test name, looks up a public
 * parameterless method of that name on a new cTest by reflection, runs it, and then closes the
 * log. Test6 and Test7 print start and end markers around building a private runner class, and
 * that runner's constructor runs its chosen inner tests synchronously: cTest6 runs test5 then
 * test6, and cTest7 runs test3. The inner tests exercise downloads, stats, localization save and
 * load, message boxes, registry lookups and settings. They share process-wide static state such as
 * cPatcherSettings.Language and the cLocalization table. Many of them build a cTestDownloader
 * first, because its constructor reloads the configuration before localization files are read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Hosting;

namespace Hosting
{
	/// <summary>
	/// ComVisible(false) keeps this type out of COM exposure even when the assembly itself is
	/// marked COM-visible.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class cTest
	{
		#region Conditional funcs
		/// <summary>
		/// With Conditional("DEBUG"), a call site built without the DEBUG symbol drops the call
		/// entirely, including evaluation of its arguments; the method itself stays in the
		/// assembly.
		/// </summary>
		[Conditional("DEBUG")]
		static internal void  Usage()
		{     
			// The help text goes to cLog rather than the console and uses \r\n line breaks; it
			// lists the -test switch and the names accepted after -t.
			cLog.Write( "\r\n"
					+ "Patcher. (c) 2007 Sample Games, Inc. Internal use only.\r\n"
					+ "\r\n"
					+ "APB Launcher.\r\n"
					+ "\r\n"
					+ "APBLauncher.exe -test   test all function.\r\n"
					+ "                        (if press ESC key, it will finish the current test."+")\r\n"
					+ "                -t Test1\r\n"
					+ "                        test load confing /language file.\r\n"
					+ "                -t Test6\r\n"
					+ "                        test gethering Stats log.\r\n"
					+ "                -t Test7\r\n"
					+ "                        test localization language features.\r\n\r\n"
					+ "                -t Test8\r\n"
					+ "                        test patcher,client,background patch.\r\n"
				);
		}

		
		//Returns the first console key that was pressed. If no key was pressed, it will
		//return ConsoleKey.NoName immediately
		public static ConsoleKey WhatConsoleKeyPressed() 
		{
			// Console.KeyAvailable does not block, so a loop can poll this between steps; it
			// throws InvalidOperationException when standard input is redirected from a file.
			if (Console.KeyAvailable)
			{
				// ReadKey(true) consumes one key without echoing it, so a second call returns the
				// next buffered key rather than the same one.
				ConsoleKeyInfo cki = Console.ReadKey(true);
				// Only Escape, OemPlus and OemMinus are announced on the console, but every key
				// read is returned to the caller.
				if (cki.Key == ConsoleKey.Escape || cki.Key == ConsoleKey.OemPlus || cki.Key == ConsoleKey.OemMinus) 
					Console.WriteLine("Pressed " + cki.Key.ToString()); //get info
				return cki.Key;
			}
			return ConsoleKey.NoName; //no key has been pressed
		}

		/// <summary>
		/// The same DEBUG-only rule as Usage applies: where DEBUG is not defined at the call site,
		/// neither the test nor the cLog.Close call runs.
		/// </summary>
		[Conditional("DEBUG")]
		static public void MainTest(string sArg)
		{
			cTest	test = new cTest();

			// A null argument skips the lookup but still reaches cLog.Close below.
			if (sArg != null)
			{
				try
				{
					// GetMethod returns null for an unknown name, and nothing runs. Exceptions
					// here come from the lookup, for example when the name matches more than one
					// overload, or from the test that runs.
					test.GetType().GetMethod(sArg)?.Invoke(test, null);
				}
				catch(Exception e)
				{
					// An exception thrown inside the test arrives wrapped in
					// TargetInvocationException, so the real failure appears as the inner
					// exception in this text, followed by the requested name.
					Console.WriteLine(string.Format("{0} Args:{1}", e, sArg));
				}
			}

		// This runs after every call, whether the test succeeded, threw or was not found, so it
		// ends logging for the run.
		cLog.Close();
		}
		#endregion Conditional funcs

		#region Test6
		/// <summary>
		/// Returns true whenever the runner's constructor returns; a failing test shows only as an
		/// exception propagating to MainTest.
		/// </summary>
		public bool Test6()
		{
			// GetCurrentMethod gives this method's reflection object, and its ToString yields the
			// signature, such as "Boolean Test6()", so the markers name the test without a
			// hard-coded string.
			Console.WriteLine("<Start " + System.Reflection.MethodBase.GetCurrentMethod()?.ToString());
			Console.WriteLine(" Start Process" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString());

			// All the work happens inside the cTest6 constructor, and the instance is not kept.
			new cTest6();

			Console.WriteLine(">End   " + System.Reflection.MethodBase.GetCurrentMethod()?.ToString());
			return true;
		}

		/// <summary>
		/// A client-manifest downloader with null where other tests pass a status delegate; tests
		/// build it so that its constructor loads the launcher configuration.
		/// </summary>
		private class cTestDownloader : cDownloader
		{
			#region Settings
				protected cPatcherSettings					m_PatcherSettings;
			#endregion Settings

			/// <summary>
			/// The arguments match the downloader in cTest6.test5, except that the base directory
			/// is cGlobals.APPLICATION_DIRECTORY rather than the parent of the working directory,
			/// and no status handler is given.
			/// </summary>
			public cTestDownloader() : base(	"Client", 
															"Client", 
															"ClientFiles.xml", 
															cGlobals.aClientDirectories, 
															cGlobals.APPLICATION_DIRECTORY, 
															null, 
															false)
			{
				// This runs only after the base constructor has finished, so the settings load
				// follows the downloader's own setup.
				InitSettings();
			}

			private void InitSettings()
			{
				// A new settings instance is stored and then the static LoadConfig runs, so every
				// construction of this class reloads the configuration.
				m_PatcherSettings = new cPatcherSettings();

				Hosting.cMain.LoadConfig();
			}
		}

		private class cTest6
		{
			public cTest6()
			{
				// test5 runs to completion, including every message box it shows, before test6
				// starts its download loop.
				test5();
				test6();
			}

			void test1()
			{
				// Each Update takes the "Client" stats object's dictionary field by ref, so it can
				// fill or replace that field in place; all values, including the time "0:10:0" and
				// the counts, are passed as strings.
				cStats.IDictionary<cStats.etOverall, string>.Update(cStats.etOverall.PATCH_SUCCESS, "TRUE", ref cStats.GetStats("Client").m_dicOverall);
				cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.SPEND_TIME, "0:10:0", ref cStats.GetStats("Client").m_dicHTTP);
				cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.DOWNLOAD_SIZE, "100000", ref cStats.GetStats("Client").m_dicHTTP);
				cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.DOWNLOAD_FILE_COUNT, "15000", ref cStats.GetStats("Client").m_dicHTTP);
				cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.TIME_OUTS_COUNT, "0", ref cStats.GetStats("Client").m_dicHTTP);
				// This is called after all the Updates, so the calculation sees every value set
				// above before Print runs.
				cStats.GetStats("Client").CalculateBeforePrint();
				cStats.GetStats("Client").Print(cStats.etOutput.NORMAL);
			}

			void test2()
			{
				// The downloader is built before FileLoad so that the configuration load in its
				// constructor has run before cPatcherSettings.Language is read.
				cTestDownloader			dl = new cTestDownloader();

				cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

				// The prompt joins two localized table entries with ". " and ends with ".";
				// Button2 is passed as the default choice, and the chosen button is logged below.
				cMessageBoxEx.etID_BUTTON dResult = cMessageBoxEx.Show(cLocalizationTable.ARebootIsRequiredInOrderToContinue + ". " + cLocalizationTable.PleaseRerunTheLauncherAfterRebooting + ".", cMessageBoxEx.etID_BUTTON_TYPE.REBOOT_Now_Later, System.Windows.Forms.MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

				cLog.Write(dResult.ToString() + "RebootWithMessageBox");
			}

			void test3()
			{
				cTestDownloader				dl = new cTestDownloader();

				cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
				// Unlike the other tests, this one uses the downloader instance itself, because
				// the out-of-disk prompt is shown through it.
				dl.ShowMessageBoxOutOfDisk(10, 1000);
			}

			void test4()
			{
				cStats.CreatePatcherStats();

				cStats.Print();

				cLog.Write("OS Info, from native window dll");
				cLog.Write("OS Name, Version & Product Type\n");

				cLog.Write("OS Name: Microsoft: " + cOSInfo.GetOSName());
				cLog.Write("OS Product Type: " + cOSInfo.GetOSProductType());
				cLog.Write("OS Version: " + cOSInfo.OSVersion);
				cLog.Write("OS Service Pack: " + cOSInfo.GetOSServicePack());
				cLog.Write("OS Process Architecture: " + cOSInfo.GetProcessArchitecture());
				cLog.Write("NumerOfProcessors: " + cOSInfo.GetNumerOfProcessors().ToString());
				cLog.Write("\n");


				cLog.Write("WMI");

				ArrayList										arrWMIValues;
				cOSInfoWMI.Win32_OperatingSystem	osInfo = new cOSInfoWMI.Win32_OperatingSystem();
				cOSInfoWMI.Win32_Processor			proc = new cOSInfoWMI.Win32_Processor();
				cOSInfoWMI.Win32_ComputerSystem	cSystemInfo = new cOSInfoWMI.Win32_ComputerSystem();
				cOSInfoWMI.Win32_NetworkAdapterConfiguration	networkInfo = new cOSInfoWMI.Win32_NetworkAdapterConfiguration();
				cOSInfoWMI.Win32_LogicalDisk	                  DiskDrive = new cOSInfoWMI.Win32_LogicalDisk();
				cOSInfoWMI.Win32_VideoController GraphicDevice = new cOSInfoWMI.Win32_VideoController();
				cOSInfoWMI.Win32_SoundDevice MultimeieaDevice = new cOSInfoWMI.Win32_SoundDevice();

				arrWMIValues = new ArrayList();

				//memory and cpu informations
				arrWMIValues.Add(osInfo);
				arrWMIValues.Add(proc);
				arrWMIValues.Add(cSystemInfo);
				arrWMIValues.Add(networkInfo);
				arrWMIValues.Add(DiskDrive);
				arrWMIValues.Add(GraphicDevice);
				arrWMIValues.Add(MultimeieaDevice);

				// The foreach casts each ArrayList element to cOSInfoWMI.IWin32, so an added
				// object that does not implement it throws InvalidCastException here. cLog.Write
				// is passed as a method group, so each WMI class writes its lines straight into
				// the log, in the insertion order above.
				foreach(cOSInfoWMI.IWin32 value in arrWMIValues)
					value.Print(cLog.Write);
			}

			void test5()
			{
				// This is the parent of the current working directory, not of the executable: a
				// working directory of C:\Game\Bin yields C:\Game. At a drive root GetParent
				// returns null, and .FullName then throws.
				String strPwd = System.IO.Directory.GetParent(System.IO.Directory.GetCurrentDirectory()).FullName;

				cMain Patcher = new cMain();
				cDownloader bgDl = new cDownloader("Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories, strPwd, new InterfaceDelegate(Patcher.StatusMessageHandler), false);

				ArrayList dlinfo = new ArrayList();
				dlinfo.Add("http://patch-eu.beta.example/Patches/Client0.2.4.464856/APBGame/Content/Audio/SoundBanks/English%28US%29/807550730.wav.zip");
				dlinfo.Add("http://patch-eu.beta.example/Patches/Client0.2.4.464856/APBGame/Content/Audio/SoundBanks/English%28US%29/1002382945.wav.zip");


				foreach (String url in dlinfo)
				{
					// tt is reset to 0 for each file and passed by ref, so DownloadFile can write
					// a value back for each download.
					Int64 tt=0;
					bgDl.DownloadFile(url, strPwd, Path.GetFileName(url), 0, ref tt, new cDownloader.cDownloadFileControl(true, false, true));
				}



				// The message-box part needs the configuration and the localization file loaded
				// first, and the cTestDownloader constructor performs the configuration load.
				cTestDownloader dl = new cTestDownloader();
				cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

				// Each button set is shown with its own name as the text; OK is repeated with
				// default buttons 1, 2 and 3 to see how each default is handled.
				cMessageBoxEx.etID_BUTTON_TYPE type;
				type = cMessageBoxEx.etID_BUTTON_TYPE.AbortRetryIgnore;
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
				type = cMessageBoxEx.etID_BUTTON_TYPE.OK;
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button2);
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button3);
				type = cMessageBoxEx.etID_BUTTON_TYPE.OKCancel;
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button2);
				type = cMessageBoxEx.etID_BUTTON_TYPE.REBOOT_Now_Later;
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2);
				type = cMessageBoxEx.etID_BUTTON_TYPE.RetryCancel;
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button2);
				type = cMessageBoxEx.etID_BUTTON_TYPE.YesNoCancel;
				cMessageBoxEx.Show(type.ToString(), type, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button3);
			}

			void test6()
			{
				String					strPwd = System.IO.Directory.GetParent(System.IO.Directory.GetCurrentDirectory()).FullName;
				cMain						Patcher = new cMain();

				// This is the same downloader setup as in test5; it is built once and reused on
				// every iteration.
				cDownloader				bgDl = new cDownloader("Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories, strPwd, new InterfaceDelegate(Patcher.StatusMessageHandler), false);
				
				ArrayList dlinfo = new ArrayList();

				cStats.CreatePatcherStats();

				dlinfo.Add("http://devbox.example/Builds/APB/Client1.0.0.1/TPI/DirectX/DirectXInstaller.dll.zip");

				// The same single URL is downloaded 10000 times to the same file name. An index
				// marker is logged before each pass so log lines can be matched to an iteration,
				// and with one URL in dlinfo the inner loop runs once per pass.
				for (int i = 0; i < 10000; i++)
				{
					cLog.Write("\n\n <Index: " + i + " >");
				foreach (String url in dlinfo)
				{
					Int64 tt=0;
					bgDl.DownloadFile(url, strPwd, Path.GetFileName(url), 0, ref tt, new cDownloader.cDownloadFileControl(true, false, true));
				}
				}
			}
		}
		#endregion TEST6

		#region TEST7
		public bool Test7()
		{
			Console.WriteLine("<Start " + System.Reflection.MethodBase.GetCurrentMethod()?.ToString());
			Console.WriteLine(" Start Process" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString());

			new cTest7();

			Console.WriteLine(">End   " + System.Reflection.MethodBase.GetCurrentMethod()?.ToString());
			return true;
		}

		class cTest7
		{
			#region Member variable
				/// <summary>
				/// A relative name, so the file is created in the process's current working
				/// directory.
				/// </summary>
				const string					strTestFile = "test7.txt";
			#endregion Member variable

			#region Information
				//configuration / language xml valid test
				//save & load string test
			#endregion Information

			#region Constructors
			public cTest7()
			{
				test3();
			}
			#endregion Constructors

			#region Test program
				void test1()
				{
					try
					{

					// The string mixes accented Latin with Hangul, CJK and kana characters, so any
					// loss of non-ASCII text shows up in the printed lines.
					string				testStr = "abcéabc, 안녕하세요. 그럼, 李雅二離螂, 愛上尾、ナｶｷ区オ";

						// Encoding.UTF8 writes a byte order mark first; the reader below uses the
						// same encoding and skips it, so the first line reads back as "Test
						// String".
						using (FileStream outFs = new FileStream(strTestFile, FileMode.Create)) 
						using (StreamWriter sw = new StreamWriter(outFs, Encoding.UTF8)) 
						{ 
							sw.WriteLine("Test String"); 
							sw.WriteLine(testStr); 
						} 

						// Leaving the inner using blocks closed and flushed the writer before this
						// point; reopening with FileMode.Open while the writer still held the file
						// could fail or miss unflushed text.
						ArrayList				arrTempLines = new ArrayList();  
						using (FileStream loadFS = new FileStream(strTestFile, FileMode.Open))  
						using (StreamReader sr = new StreamReader(loadFS, Encoding.UTF8))  
						{  
							// Peek returns -1 at the end of the stream without consuming a
							// character, so the loop reads every line, two here, and then stops.
							while (sr.Peek() >= 0)  
							{  
								arrTempLines.Add(sr.ReadLine());  
							}  
						}

						foreach (string strLine in arrTempLines)
						{
							Console.WriteLine(strLine);
						}

					}
					catch(Exception e)
					{
						cLog.Warning(e.ToString());
					}
					finally
					{
						// This runs whether or not an exception was logged. File.Delete does not
						// throw when the file is absent, but any exception it throws here escapes
						// the method, because it is outside the catch.
						File.Delete(strTestFile);
					}
				}

				void test2()
				{
					try
					{
						// The keys and values mix hyphens, underscores, slashes, quotes,
						// semicolons, equals signs and a scheme-like fragment, to check that these
						// survive the save and reload.
						cLocalization.Add("Rate-test_userdd", "안녕하세요?./\\';=-1//http:;.");
						cLocalization.Add("httpRate_test-userddhttp", "안녕하세요?./\\';=-1//http:;.");

						// Saving first means the following load reads a file that holds the two
						// added entries, and the Get afterwards reports the value as it stands
						// after that reload.
						cLocalization.FileSave("Localization", cPatcherSettings.Language.ToString());
						cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

						string strConfigValue = cLocalization.Get("httpRate_test-userddhttp");

						Console.WriteLine("[key] httpRate_test-userddhttp [Value] " + strConfigValue);
					}
					catch(Exception e)
					{
						cLog.Warning(e.ToString());
					}
				}

				void test3()
				{
					try
					{
						// This is built only for its constructor, which loads the configuration
						// before cPatcherSettings.Language is read below.
						cTestDownloader	dl = new cTestDownloader();

						// The table is initialized before FileSave, so the saved file holds its
						// entries, which FileLoad then reads back and Print lists.
						cLocalizationTable.Initialize();

						cLocalization.FileSave("Localization", cPatcherSettings.Language.ToString());
						cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
						cLocalization.Print();
					}
					catch(Exception e)
					{
						cLog.Warning(e.ToString());
					}
				}

				void test4()
				{
					try
					{
						cMain			Patcher = new cMain();

						// This is called first, before the random pick and the loop query the
						// language list.
						cLocalization.InitLanguage("Localization");

						cPatcherSettings.Language.Set(cLocalization.GetLanguageRandom("English"));
						cLog.Write("Random Seleceted Language:" +cPatcherSettings.Language );

						cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

						//skin check
						Patcher.LoadSkin();

						//all language test
						for(int j=0; j < cLocalization.GetLanguageCount(); j++)
						{
							// Each pass switches the shared language setting, reloads the
							// localization file for it and reloads the skin, so the process ends
							// on the last language in the list; the loop bound is re-read from
							// GetLanguageCount on every pass.
							cPatcherSettings.Language.Set(cLocalization.GetLanguage(j));
							cLog.Write("Random Seleceted Language:" +cPatcherSettings.Language );

							cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

							//skin check
							Patcher.LoadSkin();
						}
					}
					catch(Exception e)
					{
						cLog.Warning(e.ToString());
					}
				}

				void test5()
				{
					try
					{
						String[] lang1=null;

						lang1 = new string[]{
								"안녕",
								"하이",
								"그래 우린 이제"};
					
						String[] lang2=null;

						lang2 = new string[]{
								"good bye",
								"hi",
								"yes we now"};

						// Replacing a whole string with its counterpart gives lang2[i], so after
						// the loop strChanged holds only the last one, "yes we now".
						String strChanged="";

						for(int i=0; i< lang1.Length; i++)
						{
							strChanged = lang1[i].Replace(lang1[i], lang2[i]);
						}
					
						cLog.Write(strChanged);

						String strOriginal = "good bye hi yes we now we now hi bye good bye";

						// Replacements run in array order on the previous result and match whole
						// substrings with case sensitivity. In the sample, both "good bye" runs
						// are replaced, then both "hi", then the single "yes we now". The second
						// "we now" and the lone "bye" stay in English because they never form a
						// complete search string.
						for(int i=0; i< lang1.Length; i++)
						{
							strOriginal = strOriginal.Replace(lang2[i], lang1[i]);
						}

						cLog.Write(strOriginal);
				
					}
					catch(Exception e)
					{
						cLog.Warning(e.ToString());
					}
				}

				void test6()
				{
					//button class test
					cTestDownloader			dl = new cTestDownloader();

					cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

					Form FormBegin = new Form();
					Button btnLaunch = new Button();
					// The popup gets a new Form and Button that are never shown, plus a callback
					// lambda that does nothing.
					PopupForm popupForm = new PopupForm(FormBegin,btnLaunch, true,	M=>{ }) ;

					// Button sets of 1, 4, 14 and 100 entries are shown in turn. Each blocking
					// MessageBox.Show keeps the current layout on screen until OK is pressed, and
					// ButtonsRemoveAll clears it before the next set is added.
					popupForm.ButtonsAddOne("Korea", true);
					popupForm.Show();
					MessageBox.Show("Press OK for continue");

					popupForm.ButtonsRemoveAll();

					popupForm.ButtonsAddOne("America", true);
					popupForm.ButtonsAddOne("Korea", true);
					popupForm.ButtonsAddOne("Japan", true);
					popupForm.ButtonsAddOne("아이다", true);
					popupForm.Show();
					MessageBox.Show("Press OK for continue");

					popupForm.ButtonsRemoveAll();

					popupForm.ButtonsAddOne("Chinea", true);
					popupForm.ButtonsAddOne("Korea", true);
					popupForm.ButtonsAddOne("Thiland", true);
					popupForm.ButtonsAddOne("하룻", true);
					popupForm.ButtonsAddOne("강아지", true);
					popupForm.ButtonsAddOne("범무서운줄 모른다더니", true);
					popupForm.ButtonsAddOne("정말로", true);
					popupForm.ButtonsAddOne("니가", true);
					popupForm.ButtonsAddOne("간이 맞아?", true);
					popupForm.ButtonsAddOne("맛있는거", true);
					popupForm.ButtonsAddOne("혼자먹남?", true);
					popupForm.ButtonsAddOne("그래도", true);
					popupForm.ButtonsAddOne("그게", true);
					popupForm.ButtonsAddOne("좋아", true);
					popupForm.Show();
					MessageBox.Show("Press OK for continue");

					popupForm.ButtonsRemoveAll();

					// The labels run from "0" to "99", giving 100 buttons.
					for(int i = 0; i<100; i++)
						popupForm.ButtonsAddOne(i.ToString(), true);
					popupForm.Show();
					MessageBox.Show("Press OK for continue");
				}

				void test7()
				{
					cModifyRegistry cRegistry = new cModifyRegistry();

					string strParentDir=cGlobals.GetParentDir();

					string strinstallationRegistry ="";
					// If SOFTWARE\Wow6432Node exists under HKEY_LOCAL_MACHINE, the install key is
					// looked up beneath that node and the system is reported as Win64; otherwise
					// it is looked up directly under SOFTWARE.
					bool itsBit = cModifyRegistry.IsExistSubKey(Microsoft.Win32.Registry.LocalMachine,"SOFTWARE"+ "\\" + "Wow6432Node");

					if(itsBit)
						strinstallationRegistry = "SOFTWARE"+ "\\" + "Wow6432Node" + "\\"+ cGameInformation.RegistryKey;
					else
						strinstallationRegistry = "SOFTWARE"+"\\"+ cGameInformation.RegistryKey;

					//installation language and path


					ushort n_lanID=0;

					// Subkeys are checked in the sorted order returned, and the loop stops at the
					// first one whose stored directory equals the parent directory.
					String[] instRegistryNode = cRegistry.GetSortedListSubKeyOneStep(Microsoft.Win32.Registry.LocalMachine, strinstallationRegistry);

					for(int nCount=0; nCount < instRegistryNode.Length; nCount++)
					{
						string strNode = instRegistryNode[nCount];
						string strSubInstRegistryValue = strinstallationRegistry+ Path.DirectorySeparatorChar + strNode;

						string strInstallationLang = null;
						string strInstallationPath = null;

						object objInstallationLang = cRegistry.Read(Microsoft.Win32.Registry.LocalMachine, strSubInstRegistryValue, cGameInformation.RegistryOptionLanguageCode);
						if(objInstallationLang != null)
							strInstallationLang = cConvertType.Value<string>(objInstallationLang.ToString());

						object objInstallationPath = cRegistry.Read(Microsoft.Win32.Registry.LocalMachine, strSubInstRegistryValue, cGameInformation.RegistryOptionLanguageDir);
						if(objInstallationPath != null)
							strInstallationPath = cConvertType.Value<string>(objInstallationPath.ToString());

						// The comparison is an exact, case-sensitive string match: a stored
						// "C:\Games\X" matches a parent directory of "C:\Games\X" but not
						// "C:\Games\X\" or "c:\games\x".
						if(strInstallationLang !=null && strInstallationPath != null && strInstallationPath ==strParentDir)
						{
							// TryParse sets n_lanID to 0 when the stored code is not a number from
							// 0 to 65535, and n_lanID also stays 0 when no subkey matches, so the
							// message shows 0 in both cases.
							ushort.TryParse(strInstallationLang, out n_lanID);
							break;
						}
					}

					System.Windows.Forms.MessageBox.Show(n_lanID.ToString() + ": " + (!itsBit?"Win32":"Win64"));

				
					 itsBit = cModifyRegistry.IsExistSubKey(Microsoft.Win32.Registry.LocalMachine,"SOFTWARE"+ "\\" + "Wow6432Node");

					if(itsBit)
						strinstallationRegistry = "SOFTWARE"+ "\\" + "Wow6432Node" + "\\"+ cGameInformation.RegistryKey;
					else
						strinstallationRegistry = "SOFTWARE"+"\\"+ cGameInformation.RegistryKey;

					//installation language and path


					instRegistryNode = cRegistry.GetSortedListSubKeyOneStep(Microsoft.Win32.Registry.LocalMachine, strinstallationRegistry);

					for(int nCount=0; nCount < instRegistryNode.Length; nCount++)
					{
						string strNode = instRegistryNode[nCount];
						string strSubInstRegistryValue = strinstallationRegistry+ Path.DirectorySeparatorChar + strNode;

						string strInstallationLang = null;
						string strInstallationPath = null;

						object objInstallationLang = cRegistry.Read(Microsoft.Win32.Registry.LocalMachine, strSubInstRegistryValue, cGameInformation.RegistryOptionLanguageCode);
						if(objInstallationLang != null)
							strInstallationLang = cConvertType.Value<string>(objInstallationLang.ToString());

						object objInstallationPath = cRegistry.Read(Microsoft.Win32.Registry.LocalMachine, strSubInstRegistryValue, cGameInformation.RegistryOptionLanguageDir);
						if(objInstallationPath != null)
							strInstallationPath = cConvertType.Value<string>(objInstallationPath.ToString());

						if(strInstallationLang !=null && strInstallationPath != null && strInstallationPath ==strParentDir)
						{
							ushort.TryParse(strInstallationLang, out n_lanID);
							break;
						}
					}

					GameInstallationRegistry.SetRegistryLanguage("English", "English");
					GameInstallationRegistry.SetRegistryLanguage("English", "Japan");
					GameInstallationRegistry.SetRegistryLanguage("English", "Japanese");
					GameInstallationRegistry.SetRegistryLanguage("English", "Korean");
					GameInstallationRegistry.SetRegistryLanguage("NONE", "NONE");
					GameInstallationRegistry.SetRegistryLanguage("English", cPatcherSettings.Language.ToString());

				}

				void test8()
				{
					string lang1 = cLanguageIdentifier.ConvertLanguage(1033);//SUBLANG_ENGLISH_US
					string lang2 = cLanguageIdentifier.ConvertLanguage(2099);
					string lang3 = cLanguageIdentifier.ConvertLanguage(3500);
					string lang9 = cLanguageIdentifier.ConvertLanguage( 80);

					// Each name produced above is converted back to a number so that the input IDs
					// can be compared with their round-tripped values; "EngLish" and "Korea" check
					// names not produced by that conversion.
					ushort rv = cLanguageIdentifier.ConvertLanguage(lang1);
					ushort rv2 = cLanguageIdentifier.ConvertLanguage(lang2);
					ushort rv3 = cLanguageIdentifier.ConvertLanguage(lang3);
					ushort rv9 = cLanguageIdentifier.ConvertLanguage(lang9);
					ushort rv99 = cLanguageIdentifier.ConvertLanguage("EngLish");
					ushort rv88 = cLanguageIdentifier.ConvertLanguage("Korea");

					System.Windows.Forms.MessageBox.Show(lang1 + ": " + rv	 + "\n"
														+ lang2 +": " + rv2	 + "\n"
														+ lang3 + ": " + rv3 + "\n"
														+ lang9 + ": " + rv9 + "\n" 
														+ rv99 + "\n"
														+ rv88 + "\n");
				}

				void test9()
				{
					GameInstallationRegistry.GetRegistryLanguage("KoreAn");					
					GameInstallationRegistry.GetRegistryLanguage("English");
					GameInstallationRegistry.GetRegistryLanguage("KoreAn");
					GameInstallationRegistry.GetRegistryLanguage("KoreAn");
				}

				void test10()
				{
					// Save runs before Load, under the same folder and current language, so the
					// load reads back what was just written.
					cUISettings.Save("Localization", cPatcherSettings.Language.ToString());
					cUISettings.Load("Localization", cPatcherSettings.Language.ToString());
				}

				void test11()
				{
					//value full path  for a few option.
					//launcher backpatch restart test example method, patcher -> launcher

					string sPatch = GameInstallationRegistry.GetRegistryValue(cGameInformation.RegistryValueInitialPatchName);

					// An existing value is removed and then written back unchanged, which
					// exercises both the remove and the set paths; when the value is absent, a
					// test file name is stored instead.
					if(sPatch != null)
					{
						GameInstallationRegistry.RemoveRegistryValue(cGameInformation.RegistryValueInitialPatchName);
						GameInstallationRegistry.SetRegistryValue(cGameInformation.RegistryValueInitialPatchName, sPatch);
					}
					else
					{
						GameInstallationRegistry.SetRegistryValue(cGameInformation.RegistryValueInitialPatchName, "MeeTestLucky.patch.zip");
					}

					Program.LauncherStatus = "restart_done";			

					cMain Patcher = new cMain();
					cPatcher patcher = new cPatcher();

					patcher.Init(new InterfaceDelegate(Patcher.StatusMessageHandler), cGlobals.GetParentDir());
					// InitializeThread assigns m_dlClient through its out parameter, and every
					// later step uses that downloader, so this call must come before them.
					patcher.InitializeThread(out patcher.m_dlClient, "Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories, false);
					cGlobals.RemoveEmptyDirectories(cGlobals.GetParentDir(), cGlobals.aIgnoreEmptyDirectoriesList);
					patcher.m_dlClient.LoadLocalManifest(true);

					string strUrl = "";

					// strUrl starts empty and is passed by ref, as is m_dlClient, so CheckPatch
					// can change both.
					patcher.CheckPatch(ref patcher.m_dlClient, false ,ref strUrl, cPatcher.eType.Client);
					patcher.m_dlClient.GeneratePatchFileList();
					// The count starts at 0, and PACKAGE_CD_Install writes the updated-file total
					// back through ref before it is logged.
					Int32 iBackgroundUpdatedCount = 0;
					patcher.m_dlClient.PACKAGE_CD_Install(ref iBackgroundUpdatedCount);
					cLog.Write("EA BOX: updated " + iBackgroundUpdatedCount + " files");
				}

				void test12()
				{
					try
					{
						// Windows file names normally ignore case, so both File.Delete calls name
						// the same file. File.Delete does not throw once the file is gone, and
						// errors such as a missing drive or denied access are logged as warnings.
						cGlobals.DeleteFile("D:\\Readme.htm");
						File.Delete(@"D:\Readme.htm");
						File.Delete(@"D:\readme.htm");
					}
					catch(Exception e)
					{
						cLog.Warning(e.ToString());
					}
				}

				void test13()
				{
					// Each enum result is turned into text and its underscores are removed before
					// logging, so a name such as "A_B" is logged as "AB".
					string test = cLanguageIdentifier.Convert(cLanguageIdentifier.etPrimeLang.LANG_JAPANESE).ToString();
					string test2 = cLanguageIdentifier.Convert(cLanguageIdentifier.etPrimeLang.LANG_KOREAN).ToString();
					string test3 = cLanguageIdentifier.Convert(cLanguageIdentifier.etPrimeLang.LANG_ENGLISH).ToString();

					cLog.Write(test.Replace("_", ""));
					cLog.Write(test2.Replace("_", ""));
					cLog.Write(test3.Replace("_", ""));

					// The configuration is loaded before the settings are first read and logged.
					Hosting.cMain.LoadConfig();

					//config file save and load test
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

					// The language strings differ in case and trailing spaces, for example "French
					// ", "Spanish " and "JAPANESE" with none; each line logs what Language reports
					// after Set, together with the notes URL and the client parameters.
					cPatcherSettings.Language.Set("French  ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("Italian  ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("German  ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("Spanish ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("Russian  ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("NO      ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("KOREAN  ");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
					cPatcherSettings.Language.Set("JAPANESE");
					cLog.Write(cPatcherSettings.Language.ToString() + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);


					// Both file names are relative, so the files are written to the current
					// working directory.
					cPatcherSettings.Save("test_launcher.config");
					cPatcherSettings.SaveEnvironment("test_environment.config");
				}
			#endregion Test program

		} //test program class
		#endregion TEST7
	}
}
