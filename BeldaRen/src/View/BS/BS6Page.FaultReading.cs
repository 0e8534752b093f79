/*
 * Reads fault codes when the device has no internet access, working from the model catalogue
 * cached in preferences. It finds the job card's parent model and walks each of its sub-models.
 * For every EMS, IECU and ACM unit in turn, it sets a message filter, requests trouble codes and
 * hands any successful response to InitDtc. The page's busy flag and status text are set and
 * cleared through main-thread posts.
 */
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.Models;
using BeldaRen.Services;
using BeldaRen.Views;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.ViewModels;
using Rg.Plugins.Popup.Extensions;


namespace BeldaRen.View.BS
{
	using Node = Torronix.Apis.Domain.Products.Node;

	public partial class BS6Page : BasePage
	{
		/// <summary>
		/// Offline path only: reads fault codes from EMS, IECU and ACM units of every sub-model of
		/// the job card's model, using the model catalogue cached in preferences. Any exception
		/// ends the busy state and is shown in an alert without rethrowing.
		/// </summary>
		private async Task ReadFaults()
		{
			List<string> list = new List<string>();
			try
			{
				if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					// The 3.5-second delay runs inside the posted delegate, so it does not hold
					// back the reading below, which starts as soon as the delegate is queued.
					Device.BeginInvokeOnMainThread(async delegate {
						Working = true;
						WorkingStatusText = "Reading faults ...";
						await Task.Delay(3500);
					});
					string attribute = Preferences.Get("ModelList", "");
					// With no cached catalogue nothing is read; the busy state is cleared either way.
					if (!string.IsNullOrEmpty(attribute))
					{
						AllModelsRoot allModelsRoot = JsonConvert.DeserializeObject<AllModelsRoot>(attribute);
						if (allModelsRoot != null)
						{
							// Matches on the parent model name; if the job card's model has no
							// parent, the resulting exception lands in the catch, which resets
							// the busy state and shows it.
							AllModelResult modelData = allModelsRoot.results.Where((AllModelResult x) => x.name == jobCardSession.vehicle_model.parent.name).FirstOrDefault();
							// A missing matching model gives a null list through the
							// null-conditional, so the loop is skipped rather than throwing.
							List<SubModel> subModels = modelData?.sub_models.ToList();
							if (subModels != null && subModels.Count != 0)
							{
								// Sub-models are processed one after another, and each unit's
								// filter, request and decoding is fully awaited before the next
								// unit starts.
								for (int i = 0; i < subModels.Count; i++)
								{
									list = new List<string>();
									// ECUs with any other name are passed over. The three branches
									// below differ only in the unit name they match.
									foreach (var ecu in subModels[i].ecus)
									{
										if (ecu.name == "EMS")
										{
											list.Add("EMS");
											// The filter takes this unit's transmit and receive
											// headers and protocol before its read request. The
											// 500 ms and 1000 ms pauses space out the filter
											// change, the request and the following unit.
											await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol.name);
											await Task.Delay(500);
											ReadDtcResponseModel emsResponse = await GetRP1210DTC(ecu.read_dtc_fn_index.value, ecu.tx_header, ecu.rx_header, ecu.protocol.name);
											await Task.Delay(1000);
											// Only a status of exactly "NO_ERROR" is decoded. A
											// null response or any other status skips the unit
											// without notice.
											if (emsResponse != null && !string.IsNullOrEmpty(emsResponse.status) && emsResponse.status == "NO_ERROR")
											{
												// Takes the first dataset's code, so an ECU with an
												// empty dataset list throws here. The catch then
												// abandons every remaining unit and sub-model.
												await InitDtc(ecu.name, ecu.datasets[0].code, emsResponse);
											}
										}
										if (ecu.name == "IECU")
										{
											await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol.name);
											await Task.Delay(500);
											ReadDtcResponseModel iecuResponse = await GetRP1210DTC(ecu.read_dtc_fn_index.value, ecu.tx_header, ecu.rx_header, ecu.protocol.name);
											await Task.Delay(1000);
											if (iecuResponse != null && !string.IsNullOrEmpty(iecuResponse.status) && iecuResponse.status == "NO_ERROR")
											{
												await InitDtc(ecu.name, ecu.datasets[0].code, iecuResponse);
											}
										}
										if (ecu.name == "ACM")
										{
											await DependencyService.Get<IConnectionRP>().SetMessageFilter(ecu.tx_header, ecu.rx_header, ecu.protocol.name);
											await Task.Delay(500);
											ReadDtcResponseModel acmResponse = await GetRP1210DTC(ecu.read_dtc_fn_index.value, ecu.tx_header, ecu.rx_header, ecu.protocol.name);
											await Task.Delay(1000);
											if (acmResponse != null && !string.IsNullOrEmpty(acmResponse.status) && acmResponse.status == "NO_ERROR")
											{
												await InitDtc(ecu.name, ecu.datasets[0].code, acmResponse);
											}
										}
									}
								}
							}
						}
					}
					// Reached whether or not anything was read, including an empty catalogue or an
					// unmatched model.
					Device.BeginInvokeOnMainThread(async delegate {
						Working = false;
						WorkingStatusText = "";
					});
				}
				else
				{
					Node emsNode = physicalProduct.Nodes.FirstOrDefault((Node x) => x.NodeId.Id == "(1.1.0)");
					Node iecuNode = physicalProduct.Nodes.FirstOrDefault((Node x) => x.NodeId.Id == "(6.2.0)");
					Node acmNode = physicalProduct.Nodes.FirstOrDefault((Node x) => x.NodeId.Id == "(2.1.0)");
					Node tgw2Node = physicalProduct.Nodes.FirstOrDefault((Node x) => x.NodeId.Id == "(12.1.0)");
				}
			}
			catch (Exception ex)
			{
				// Posted to the main thread because the busy properties and the alert belong to
				// the page's UI.
				Device.BeginInvokeOnMainThread(async delegate
				{
					Working = false;
					WorkingStatusText = "";
					await DisplayAlert("Alert", ex.Message, "Ok");
				});
			}
		}
	}
}
