/*
 * Checks a remote update service for a newer app package, then downloads and installs it on
 * platforms whose IAppUpdate service reports itself update-capable. UpdateManager's static members
 * hold that platform service, a repeating timer and the latest check result. Init starts the
 * timer, and its callback queries the service and raises UpdateAvailable on the main thread when
 * an update exists. UpdateUIPage drives the install: on construction it downloads the package
 * through UpdateClient, shows progress from its DownloadProgress event, then hands the bytes to
 * the platform installer. UpdateClient builds query URLs under one base address and turns failures
 * into false or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Xamarin.Forms;
using TripUpload.PlatformSpecific;
using System.Threading.Tasks;
using System.Net;
using System.IO;

namespace TripUpload.Updating
{
		internal class UpdateManager
		{
				public delegate void UpdateAvailableDelegate();

				/// <summary>
				/// Keeps no state beyond its DownloadProgress subscribers, so each user creates its
				/// own instance; the page keeps one so its progress handler stays attached for the
				/// whole download.
				/// </summary>
				private class UpdateClient
				{
						private class Param
						{
								public string Name;
								public string Value;

								public Param(string strName, string strValue)
								{
										Name = strName;
										Value = strValue;
								}

								/// <summary>
								/// Name and value are both URL-encoded, so a value of "a b" is sent
								/// as a+b.
								/// </summary>
								public string AsQuery()
								{
										return string.Format("{0}={1}", System.Web.HttpUtility.UrlEncode(Name), System.Web.HttpUtility.UrlEncode(Value));
								}
						}

						/// <summary>
						/// Both values are byte counts, and Total comes from the response's
						/// Content-Length header.
						/// </summary>
						public class DownloadProgressEventArgs : EventArgs
						{
								public long Progress { get; }
								public long Total { get; }

								public DownloadProgressEventArgs(long lngProgress, long lngTotal)
								{
										Progress = lngProgress;
										Total = lngTotal;
								}
						}

						public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
						/// <summary>
						/// Raised only on the download path that knows the Content-Length, never
						/// when the length is unknown.
						/// </summary>
						public event DownloadProgressEventHandler DownloadProgress;

						const int STREAM_CHUNK_SIZE = 4096;
						/// <summary>
						/// The base address is read once, when the class is first used, and
						/// endpoint names are joined to it by plain concatenation, so the base must
						/// end with a slash.
						/// </summary>
						static readonly string UPDATE_URL = Environment.GetEnvironmentVariable("TRIPUPLOAD_UPDATE_URL") ?? @"https://updates.example/AndroidUpdate/";

						public async Task<bool> CheckUpdate(string strPackageName, int intVersion)
						{
								try
								{
										byte[] abytResponse =
												await ProcessHttpQuery("UpdateCheck.ashx",
										new Param("package", strPackageName),
										new Param("version", intVersion.ToString()));

										// An update is signalled only by the literal body 1; any
										// other body and any exception both count as no update.
										return UTF8Encoding.UTF8.GetString(abytResponse) == "1";
								}
								catch (Exception)
								{
										return false;
								}
						}

						public async Task<byte[]> DownloadUpdate(string strPackageName)
						{
								try
								{
										byte[] abytResponse =
												await ProcessHttpQueryWithProgress("UpdateDownload.ashx", new Param("package", strPackageName));

										return abytResponse;
								}
								catch (Exception)
								{
										// Null signals a failed download, which UpdateProcedure
										// turns into an exception.
										return null;
								}
						}

						async Task<byte[]> ProcessHttpQuery(string strEndpoint, params Param[] apParams)
						{
								Uri uriQuery = new Uri(UPDATE_URL + strEndpoint);

								string strUriQuery = String.Format("{0}{1}{2}{3}",
								        uriQuery.Scheme,
								        Uri.SchemeDelimiter,
								        uriQuery.Authority,
								        uriQuery.AbsolutePath);

								if (apParams != null && apParams.Length > 0)
								{
										List<string> alsQueries = new List<string>();
										foreach (var objParam in apParams)
										{
												alsQueries.Add(objParam.AsQuery());
										}

										// For example, package "p" and version 7 produce
										// .../UpdateCheck.ashx?package=p&version=7.
										uriQuery = new Uri(strUriQuery + "?" + string.Join("&", alsQueries));
								}

								// The whole response body is buffered in memory before the bytes
								// are returned.
								WebClient wcClient = new System.Net.WebClient();
								using (Stream sReader = await wcClient.OpenReadTaskAsync(uriQuery))
								using (var sMemory = new MemoryStream())
								{
										sReader.CopyTo(sMemory);
										return sMemory.ToArray();
								}
						}

						async Task<byte[]> ProcessHttpQueryWithProgress(string strEndpoint, params Param[] apParams)
						{
								WebClient wcClient = new WebClient();
								// Serves both as the running byte count and as the offset where
								// the next chunk is written.
								int intReceivedBytes = 0;
								DateTime dtLastEvent = DateTime.UtcNow;

								//Create new Uri and query
								Uri uriQuery = new Uri(UPDATE_URL + strEndpoint);

								string strUriQuery = string.Format("{0}{1}{2}{3}",
								                                   uriQuery.Scheme,
								                                   Uri.SchemeDelimiter,
								                                   uriQuery.Authority,
								                                   uriQuery.AbsolutePath);

								if (apParams != null && apParams.Length > 0)
								{
										List<string> alsQueries = new List<string>();
										foreach (var objParam in apParams)
										{
												alsQueries.Add(objParam.AsQuery());
										}

										uriQuery = new Uri(strUriQuery + "?" + string.Join("&", alsQueries));
								}

								//Start querying
								using (Stream sStream = await wcClient.OpenReadTaskAsync(uriQuery))
								{
										if (wcClient.ResponseHeaders[HttpResponseHeader.ContentLength] != null)
										{
												//Response has a content length header; do chunked downloads
												int intTotalBytes = int.Parse(wcClient.ResponseHeaders[HttpResponseHeader.ContentLength]);
												DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(0, intTotalBytes));
												byte[] abytOutput = new byte[intTotalBytes];

												while (intReceivedBytes < intTotalBytes)
												{
														// Each read asks for at most STREAM_CHUNK_SIZE bytes
														// at the current offset, so a 10000-byte package
														// needs at least three reads (up to 4096, 4096 and
														// 1808), and the stream may return fewer bytes per
														// read.
														int intByteChunk = await sStream.ReadAsync(abytOutput, intReceivedBytes,
																		Math.Min(abytOutput.Length - intReceivedBytes, UpdateClient.STREAM_CHUNK_SIZE));

														//connection closed before all the bytes arrived
														if (intByteChunk == 0)
														{
																DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(intReceivedBytes, intTotalBytes));
																await Task.Yield();
																// The last progress event reports how far the
																// download got before the stream ended early, and
																// the exception then reaches DownloadUpdate, which
																// returns null.
																throw new EndOfStreamException();
														}

														intReceivedBytes += intByteChunk;

														// Limits progress events to about one per second;
														// taking the absolute difference means a clock step
														// backwards of a second or more still triggers one.
														if (Math.Abs((DateTime.UtcNow - dtLastEvent).TotalMilliseconds) >= 1000)
														{
																DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(intReceivedBytes, intTotalBytes));
																dtLastEvent = DateTime.UtcNow;
														}
												}

												return abytOutput;
										}
										else
										{
												//No content length header; download as much as possible
												byte[] abytBuffer = new byte[UpdateClient.STREAM_CHUNK_SIZE];
												byte[] abytOutput = new byte[0];

												do
												{
														int intByteChunk = await sStream.ReadAsync(abytBuffer, 0, abytBuffer.Length);

														//end of data
														if (intByteChunk == 0)
														{
																await Task.Yield();
																break;
														}

														// The array grows by exactly the chunk size, and
														// intReceivedBytes equals the old length, so each
														// chunk is copied onto the end.
														Array.Resize(ref abytOutput, abytOutput.Length + intByteChunk);
														Array.Copy(abytBuffer, 0, abytOutput, intReceivedBytes, intByteChunk);
														intReceivedBytes += intByteChunk;
												}
												while (true);

												return abytOutput;
										}
								}
						}
				}

				/// <summary>
				/// Holds the platform update service, fetched lazily by the AppUpdate property.
				/// </summary>
				private static IAppUpdate ms_auUpdate;
				/// <summary>
				/// Created once by Init and held in a static field, so the timer stays referenced
				/// and keeps firing.
				/// </summary>
				private static System.Threading.Timer ms_tUpdateTimer;

				/// <summary>
				/// Every CheckForUpdates call overwrites this, so it reflects the latest check, and
				/// a failed check leaves it false.
				/// </summary>
				public static bool IsUpdateAvailable
				{
						get;
						private set;
				}

				public static event UpdateAvailableDelegate UpdateAvailable;

				public static string PackageName
				{
						get
						{
								// PackageName and Version fall back to an empty string and 0 when
								// the platform can't update.
								if (AppUpdate.UpdateCapable)
								{
										return AppUpdate.GetPackageName();
								}
								else
								{
										return String.Empty;
								}
						}
				}

				public static int Version
				{
						get
						{
								if (AppUpdate.UpdateCapable)
								{
										return AppUpdate.GetPackageVersion();
								}
								else
								{
										return 0;
								}
						}
				}

				static IAppUpdate AppUpdate
				{
						get
						{
								if (UpdateManager.ms_auUpdate == null)
								{
										// Fetched from DependencyService as the shared global
										// instance on first use, then reused from the field.
										UpdateManager.ms_auUpdate = DependencyService.Get<IAppUpdate>(DependencyFetchTarget.GlobalInstance);
								}

								return UpdateManager.ms_auUpdate;
						}
				}

				public static void Init()
				{
						if (ms_tUpdateTimer == null)
						{
								if (AppUpdate.UpdateCapable)
								{
										// The first check runs 5 seconds after Init and later
										// checks every 12 hours, on a thread-pool thread.
										ms_tUpdateTimer = new System.Threading.Timer(OnTimerExpire, null, TimeSpan.FromSeconds(5), TimeSpan.FromHours(12));
								}
						}
				}

				/// <summary>
				/// Fire-and-forget: callers can't await this method, unlike CheckForUpdates.
				/// </summary>
				public static async void BackgroundUpdateCheck()
				{
						if (AppUpdate.UpdateCapable)
						{
								await CheckForUpdates();
						}
				}

				/// <summary>
				/// UpdateCapable is not checked here, so on an incapable platform the query carries
				/// an empty package name and version 0.
				/// </summary>
				public static async Task<bool> CheckForUpdates()
				{
						UpdateClient ucClient = new UpdateClient();
						IsUpdateAvailable = await ucClient.CheckUpdate(PackageName, Version);
						return IsUpdateAvailable;
				}

				static void InstallUpdate(byte[] abytApk)
				{
						if (AppUpdate.UpdateCapable)
						{
								AppUpdate.DoUpdate(abytApk);
						}
				}

				static async void OnTimerExpire(object arg)
				{
						// Timer callbacks run off the UI thread, so the event is posted to the
						// main thread for subscribers that touch the UI.
						if (await CheckForUpdates())
						{
								Device.BeginInvokeOnMainThread(() =>
								{
										UpdateAvailable?.Invoke();
								});
						}
				}

				public class UpdateUIPage : ContentPage
				{
						StackLayout m_slContainer;
						Label m_lblTitle;
						Grid m_gLayout;
						Label m_lblStatus;
						ProgressBar m_pbProgress;
						Button m_butReturn;

						UpdateClient m_ucClient = new UpdateClient();

						public UpdateUIPage()
						{
								NavigationPage.SetHasBackButton(this, false);
								Title = "Software Update";

								m_slContainer = new StackLayout();

								m_lblTitle = new Label
								{
										Text = "Software Update",
										FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
										VerticalOptions = LayoutOptions.Start,
										HorizontalOptions = LayoutOptions.CenterAndExpand
								};

								m_gLayout = new Grid
								{
										VerticalOptions = LayoutOptions.FillAndExpand,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										RowDefinitions =
										{
												new RowDefinition
												{
														// The star rows above and below split the spare
														// height equally, which centres the status label and
														// the 40-unit progress row vertically.
														Height = GridLength.Star
												},
												new RowDefinition
												{
														Height = GridLength.Auto
												},
												new RowDefinition
												{
														Height = new GridLength(40, GridUnitType.Absolute)
												},
												new RowDefinition
												{
														Height = GridLength.Star
												}
										}
								};

								m_lblStatus = new Label
								{
										Text = "Preparing...",
										HorizontalOptions = LayoutOptions.CenterAndExpand
								};

								m_pbProgress = new ProgressBar()
								{
										MinimumHeightRequest = 40,
										HeightRequest = 40,
										VerticalOptions = LayoutOptions.FillAndExpand,
										HorizontalOptions = LayoutOptions.FillAndExpand
								};

								m_butReturn = new Button
								{
										Text = "Return to App",
										IsEnabled = false,
										VerticalOptions = LayoutOptions.End,
										HorizontalOptions = LayoutOptions.FillAndExpand
								};

								m_gLayout.Children.Add(m_lblStatus, 0, 1);
								m_gLayout.Children.Add(m_pbProgress, 0, 2);

								m_slContainer.Children.Add(m_lblTitle);
								m_slContainer.Children.Add(m_gLayout);
								m_slContainer.Children.Add(m_butReturn);

								Content = m_slContainer;

								m_butReturn.Clicked += m_butReturn_Clicked;
								m_ucClient.DownloadProgress += m_ucClient_DownloadProgress;

								// The download starts as soon as the page is built;
								// UpdateProcedure is async void, so the constructor returns at its
								// first await.
								UpdateProcedure();
						}

						private async void m_butReturn_Clicked(object sender, EventArgs e)
						{
								await Navigation.PopAsync();
						}

						private async void UpdateProcedure()
						{
								try
								{
										// Status changes are posted to the main thread because
										// code after an await may resume on another thread.
										Device.BeginInvokeOnMainThread(() =>
										{
												m_lblStatus.Text = "Downloading update...";
										});

										// The throw expression turns a null from DownloadUpdate
										// into an exception, so the catch block shows the failure
										// message.
										byte[] abytUpdate = await m_ucClient.DownloadUpdate(PackageName) ?? throw new WebException("Download failed");

										Device.BeginInvokeOnMainThread(() =>
										{
												m_lblStatus.Text = "Installing update...";
										});

										// InstallUpdate does nothing on an incapable platform, yet
										// the page still goes on to enable the return button.
										InstallUpdate(abytUpdate);

										Device.BeginInvokeOnMainThread(() =>
										{
												m_butReturn.IsEnabled = true;
										});
								}
								catch (Exception)
								{
										Device.BeginInvokeOnMainThread(() =>
										{
												m_lblStatus.Text = "Update failed! Please try again.";
												m_butReturn.IsEnabled = true;
										});
								}
						}

						private void m_ucClient_DownloadProgress(object sender, UpdateClient.DownloadProgressEventArgs e)
						{
								// Skips the update when Total is 0, which avoids dividing by zero;
								// otherwise the bar gets a 0 to 1 fraction, for example 2048 of
								// 8192 bytes gives 0.25.
								if (e.Total > 0)
								{
										m_pbProgress.Progress = (double)e.Progress / (double)e.Total;
								}
						}

						protected override bool OnBackButtonPressed()
						{
								// Returning true consumes the hardware back button, so the user
								// can leave only through the return button once it is enabled.
								return true;
						}
				}
		}
}
