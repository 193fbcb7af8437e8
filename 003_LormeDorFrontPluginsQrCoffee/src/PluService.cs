/*
 * Keeps a table that maps menu item articles to PLU codes. It stores the table as JSON in the
 * front's custom data and reads it back for lookups. A timer refreshes the table by one of two
 * paths. One path reads the external menu through TransportApiClient and pulls codes from item
 * tags with a regex. The other path downloads a ready-made list from the configured URL. The
 * timer, clients and regex are static, so GetPLU and UpdatePluList can run without an instance,
 * but they need one of the StartFetchingPluList overloads to have run first.
 */
using LormeDor.Front.Plugins.QrCoffee.Configuration;
using LormeDor.Front.Plugins.QrCoffee.DTOs;
using LormeDor.Front.Plugins.QrCoffee.Transport;
using LormeDor.Front.Plugins.QrCoffee.Transport.Responses;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.QrCoffee
{
    public class PluService : IDisposable
    {
        private const string CustomDataKey = "PluList";
        /// <summary>
        /// These static initializers read QrCoffeePlugin.PluginConfigService, so that service must
        /// be assigned before PluService is first used; QrCoffeePlugin assigns it before it
        /// constructs this class.
        /// </summary>
        private static readonly string _url = QrCoffeePlugin.PluginConfigService.Get(s => s.Url);
        private static readonly int _fetchIntervalMinutes = QrCoffeePlugin.PluginConfigService.Get(s => s.FetchIntervalPerMinutes);
        private static HttpClient _httpClient;
        private static TransportApiClient _transportApiClient;
        private static Regex _pluRegex;

        /// <summary>
        /// Only one refresh timer exists at a time; calling either StartFetchingPluList again
        /// replaces the reference without disposing the previous timer.
        /// </summary>
        private static Timer _timer;

        /// <summary>
        /// UseWebMenu wins over UseUrlForPluMapping when both are set; if neither is set, no timer
        /// starts. Any failure here shows an error, logs it and shuts the plugin down.
        /// </summary>
        public PluService(Regex regex)
        {
            try
            {
                if (QrCoffeePlugin.PluginConfigService.Get(s => s.UseWebMenu))
                {
                    StartFetchingPluList(regex);
                }
                else if (QrCoffeePlugin.PluginConfigService.Get(s => s.UseUrlForPluMapping))
                {
                    StartFetchingPluList();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(
                    $"Ошибка инициализации PluService. Плагин \"QrCoffee\" не будет запущен.\n" + $"Причина: \"{ex.Message}\"",
                    typeof(QrCoffeePlugin).Name);

                PluginContext.Log.Error("Failed initialize transport client. Plugin will not be started.", ex);
                
                PluginContext.Shutdown();
            }
        }

        public static void StartFetchingPluList()
        {
            _httpClient = new HttpClient();
            // The first fetch runs after 3 seconds and then repeats every _fetchIntervalMinutes
            // minutes, e.g. 15 gives a refresh every quarter hour. A value of 0 makes
            // System.Threading.Timer fire only once, and a negative value throws, which the
            // constructor's catch turns into a shutdown.
            _timer = new Timer(async _ => await FetchPluListAsync(), null, TimeSpan.FromSeconds(3), TimeSpan.FromMinutes(_fetchIntervalMinutes));
        }

        public static void StartFetchingPluList(Regex regex)
        {
            _pluRegex = regex;
            _transportApiClient = new TransportApiClient();
            // Same schedule as the URL path, but each tick reads the external menu and extracts
            // codes with _pluRegex.
            _timer = new Timer(async _ => await FetchPluListFromTransportAsync(), null, TimeSpan.FromSeconds(3), TimeSpan.FromMinutes(_fetchIntervalMinutes));
        }

        private static async Task FetchPluListFromTransportAsync()
        {
            try
            {
                var response = await _transportApiClient.ExternalMenuById();

                // A missing menu, or one with no groups, or one whose groups all lack items, is
                // thrown to the catch below, so the stored list stays as it was.
                if (response?.ItemGroups == null || response.ItemGroups.Count == 0)
                {
                    throw new NullReferenceException("Failed receiving external menu. Result or item groups is null.");
                }

                if (response.ItemGroups.TrueForAll(itemGroup => itemGroup.Items == null || itemGroup.Items.Count == 0))
                {
                    throw new Exception("Not found items in groups in external menu.");
                }

                var pluList = new List<PluItem>();

                // Groups with a null Items list are skipped by the null-conditional call.
                response.ItemGroups.ForEach(group =>
                    group.Items?.ForEach(item =>
                    {
                        // An item with null or empty Tags is skipped without aborting the
                        // whole refresh.
                        if (item.Tags == null || item.Tags.Count == 0)
                        {
                            return;
                        }

                        if (!TryGetPluFromTags(item, _pluRegex, out var pluItem))
                        {
                            return;
                        }

                        pluList.Add(pluItem);
                    }));

                // When no item yields a code, an error is shown and the method returns before
                // writing, so the previous table in custom data is kept.
                if (pluList.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage("Коды PLU не найдены во внешнем меню.", typeof(QrCoffeePlugin).Name);
                    PluginContext.Log.Error($"Not found plu codes in web menu items.");
                    return;
                }

                // The stored JSON is the serialized List<PluItem>, which is the shape GetPLU
                // deserializes.
                var json = JsonConvert.SerializeObject(pluList);
                PluginContext.Operations.AddOrUpdateCustomData(CustomDataKey, json);

                PluginContext.Log.Info($"Fetched PLU list: {json}");

                PluginContext.Operations.AddNotificationMessage("PLU-коды успешно обновлены.", typeof(QrCoffeePlugin).Name);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage("Ошибка обновления кодов PLU.", typeof(QrCoffeePlugin).Name);
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Takes the first tag that matches the regex and gives a positive number. The digits in
        /// the match become the code. For example, with the plugin's pattern, "PLU=0042" gives
        /// digits "0042" and code 42, stored against the item's Sku. "PLU=0000" parses to 0 and is
        /// passed over in favour of later tags. If no tag qualifies, pluItem is null and the result
        /// is false.
        /// </summary>
        private static bool TryGetPluFromTags(Item item, Regex regex, out PluItem pluItem)
        {
            foreach (var tag in item.Tags)
            {
                var match = regex.Match(tag);

                if (match.Success)
                {
                    var digits = new string(match.Value.Where(char.IsDigit).ToArray());

                    if (int.TryParse(digits, out int plu) && plu > 0)
                    {
                        pluItem = new PluItem
                        {
                            OriginArticle = item.Sku,
                            PluCode = plu
                        };

                        return true;
                    }
                }
            }

            pluItem = null;

            return false;
        }

        private static async Task FetchPluListAsync()
        {
            try
            {
                // On this path the response body is stored unchanged, so the endpoint must return
                // a JSON array in PluItem form for GetPLU to parse it. An empty body only logs a
                // warning and keeps the old table. Unlike the menu path, failures are logged but
                // not shown to the user.
                var response = await _httpClient.GetStringAsync(_url);

                if (string.IsNullOrEmpty(response))
                {
                    PluginContext.Log.Warn("Received empty response from API.");
                    return;
                }

                PluginContext.Operations.AddOrUpdateCustomData(CustomDataKey, response);

                PluginContext.Log.Info($"Fetched PLU list: {response}");

                PluginContext.Operations.AddNotificationMessage("PLU-коды успешно обновлены.", typeof(QrCoffeePlugin).Name);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Returns the code of the first entry whose OriginArticle equals the article, formatted to
        /// at least four digits. For example, 42 becomes "0042". It returns an empty string when
        /// custom data is empty, when nothing matches, or when parsing fails.
        /// </summary>
        public static string GetPLU(string article)
        {
            try
            {
                var customData = PluginContext.Operations.TryGetCustomData(CustomDataKey);

                if (string.IsNullOrEmpty(customData))
                {
                    PluginContext.Log.Warn("PLU list is empty or not found in CustomData.");
                    return string.Empty;
                }

                var pluList = JsonConvert.DeserializeObject<List<PluItem>>(customData);
                var match = pluList?.FirstOrDefault(item => item.OriginArticle == article);

                if (match != null)
                {
                    PluginContext.Log.Info($"PLU match found for article '{article}': PLU code = {match.PluCode}");
                }
                else
                {
                    PluginContext.Log.Warn($"No matching PLU found for article '{article}'.");
                }

                return match?.PluCode.ToString("D4") ?? string.Empty;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error getting PLU by article '{article}': {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs one refresh on demand and picks the source by UseWebMenu alone; it does not check
        /// UseUrlForPluMapping.
        /// </summary>
        internal static async Task UpdatePluList()
        {
            if (QrCoffeePlugin.PluginConfigService.Get(s => s.UseWebMenu))
            {
                await FetchPluListFromTransportAsync();
            }
            else
            {
                await FetchPluListAsync();
            }
        }

        /// <summary>
        /// Disposes the static timer and clients, which all instances share.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            _transportApiClient?.Dispose();
            _httpClient?.Dispose();
        }
    }
}
