/*
 * Talks to a biometric access device over HTTP. Every method builds its own handler and HttpClient
 * with a Digest credential for the device root, sends one request and blocks on `.Result`, so
 * nothing is reused between calls. Profile, deletion, search and face-library calls send a JSON
 * body to an ISAPI path with `format=json` in the query. Search and face queries return the reply
 * deserialized into a model, while the other calls return only a status code or nothing. The only
 * shared state is the address and credentials fixed in the constructor.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using LormeDor.Biometric.DeviceClient.Models;
using Newtonsoft.Json;

namespace LormeDor.Biometric.DeviceClient
{
    public partial class Client
    {
        /// <summary>
        /// These fields, set once in the constructor, build every request URL and credential; the
        /// public properties below are never read here.
        /// </summary>
        private readonly string _pas;
        private readonly string _login;
        private readonly string _ip;
        public string login { get; set; } // логи
        public string pas { get; set; } // пароль
        public string ip { get; set; } // ip
        public Client(string ip, string login, string pas)
        {
            _login = login;
            _pas = pas;
            _ip = ip;
        }

        /// <summary>
        /// Fetches any absolute URL with the device credentials and returns the body as a data URI
        /// that an HTML img tag can show directly.
        /// </summary>
        public string DownloadImg(string url)
        {
            var bi3 = new System.Windows.Media.Imaging.BitmapImage();
            var uri = new Uri(url);
            // The credential is registered for the device root with the "Digest" scheme, so it is
            // offered only to URLs under that prefix. A URL on another host gets no credentials.
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            // PreAuthenticate lets the handler send the Authorization header on later requests to
            // the same URI without waiting for another challenge. The first request still takes a
            // 401 round trip.
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (HttpClient httpClient = new HttpClient(httpClientHandler))
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("GET"), url))
                    {
                        // TryAddWithoutValidation is used because the multi-value Accept list with
                        // q-weights is passed through as written rather than parsed.
                        request.Headers.TryAddWithoutValidation("Accept", "image/avif,image/webp,image/apng,image/svg+xml,image/*,*/*;q=0.8");
                        request.Headers.TryAddWithoutValidation("Accept-Encoding", "gzip, deflate");

                        // Blocking on `.Result` wraps network failures in an AggregateException.
                        // The bytes are encoded whatever the status code is.
                        var response = httpClient.SendAsync(request).Result;
                        var t = response.Content.ReadAsByteArrayAsync().Result;
                        string base64String = Convert.ToBase64String(t);
                        // The prefix always says image/jpeg; the response's Content-Type header is
                        // not consulted. For example, bytes AQID become
                        // "data:image/jpeg;base64,AQID".
                        string src = "data:image/jpeg;base64," + base64String;
                        return src;
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the device answers its deviceInfo query with the given credentials.
        /// </summary>
        public HttpStatusCode ConnectDevice() // подключение
        {
            var url = new Uri("http://" + _ip + "/ISAPI/System/deviceInfo"); // ссылка на запрос
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    // The first response decides the outcome: EnsureSuccessStatusCode throws
                    // HttpRequestException on a non-2xx reply, and otherwise the method returns at
                    // once. The result is therefore a success code or an exception.
                    for (var i = 0; i < 5; i++)
                    {
                        var response = httpClient.GetAsync(url); // получение ответа
                        var result = response.Result.EnsureSuccessStatusCode(); // ошибка в случаи неудачного подключения
                        return result.StatusCode;
                    }
                }
            }

            return HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// The returned status code is the only sign of success; the reply body is not read.
        /// </summary>
        public HttpStatusCode PostEmployee(EmployeeJson employeeJson) // отправка профиля на сканер
        {
            var data = JsonConvert.SerializeObject(employeeJson); // профиль преобразуется в json
            var url = new Uri("http://" + _ip + "/ISAPI/AccessControl/UserInfo/Record"); // ссылка на запрос
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), "http://" + _ip + "/ISAPI/AccessControl/UserInfo/Record?format=json"))
                    {
                        // StringContent defaults to text/plain, so the next line replaces the
                        // Content-Type with application/json.
                        request.Content = new StringContent(data);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                        var response = httpClient.SendAsync(request).Result;
                        return response.StatusCode;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the deletion as PUT, as this endpoint expects, and returns the device's status.
        /// </summary>
        public HttpStatusCode DeleteEmployee(DeleteEmp delete)
        {
            // The DeleteEmp model is serialized as the whole request body; its property names must
            // match what the device expects.
            var data = JsonConvert.SerializeObject(delete);
            var url = new Uri("http://" + _ip + "/ISAPI/AccessControl/UserInfo/Delete");
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("PUT"), "http://" + _ip + "/ISAPI/AccessControl/UserInfo/Delete?format=json"))
                    {
                        request.Content = new StringContent(data);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                        var response = httpClient.SendAsync(request).Result;
                        return response.StatusCode;
                    }
                }
            }
        }

        /// <summary>
        /// POSTs the search criteria and maps the JSON reply onto SearchResult.
        /// </summary>
        public SearchResult SearchEmployee(SearchEmp search)
        {
            var data = JsonConvert.SerializeObject(search);
            var url = new Uri("http://" + _ip + "/ISAPI/AccessControl/UserInfo/Search");
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), "http://" + _ip + "/ISAPI/AccessControl/UserInfo/Search?format=json"))
                    {
                        request.Content = new StringContent(data);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                        var response = httpClient.SendAsync(request).Result;
                        // The body is deserialized whatever the status is. An empty body makes
                        // DeserializeObject return null, and an error reply that is not JSON
                        // throws a JsonReaderException.
                        var srchEmp = JsonConvert.DeserializeObject<SearchResult>(response.Content.ReadAsStringAsync().Result);
                        return srchEmp;
                    }
                }
            }
        }

        /// <summary>
        /// Queries the face library at FDSearch and maps the reply onto ImgResult, with the same
        /// handling of the body as SearchEmployee.
        /// </summary>
        public ImgResult GetImg(Img img)
        {
            var data = JsonConvert.SerializeObject(img);
            var url = new Uri("http://" + _ip + "/ISAPI/Intelligent/FDLib/FDSearch");
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), "http://" + _ip + "/ISAPI/Intelligent/FDLib/FDSearch?format=json"))
                    {
                        request.Content = new StringContent(data);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                        var response = httpClient.SendAsync(request).Result;
                        var srchEmp = JsonConvert.DeserializeObject<ImgResult>(response.Content.ReadAsStringAsync().Result);
                        return srchEmp;
                    }
                }
            }
        }

        /// <summary>
        /// Uploads a face picture given as a data URI, together with a JSON record string, to the
        /// face library. The response is not read or returned.
        /// </summary>
        public void SendEmployeeFace(string face, string data)
        {
            // Keeps only the text after the first comma: "data:image/jpeg;base64,AAAA" becomes
            // "AAAA". With no comma, IndexOf gives -1, so +1 makes it 0 and the whole string is
            // decoded. Invalid base64 throws a FormatException before any request is made.
            var imgBase64 = face.Substring(face.IndexOf(',') + 1);
            var buffer = Convert.FromBase64String(imgBase64);
            var path = Environment.CurrentDirectory;
            // The image goes through a fixed file name in the current directory. Each call
            // overwrites it, and the file is read back below to build the upload.
            File.WriteAllBytes(path + "\\image.jpg", buffer);
            var url = new Uri("http://" + _ip + "/ISAPI/Intelligent/FDLib/FDSetUp");
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Credentials = myCache,
                PreAuthenticate = true
            })
            {
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("PUT"), "http://" + _ip + "/ISAPI/Intelligent/FDLib/FDSetUp?format=json"))
                    {
                        // Part names matter to the device: "FaceDataRecord" carries the JSON
                        // record and "img" carries the file, named image.jpg.
                        var multiContent = new MultipartFormDataContent
                        {
                            {new StringContent(data), "FaceDataRecord"},
                            {new ByteArrayContent(File.ReadAllBytes(path + "\\image.jpg")), "img", "image.jpg"}
                        };
                        request.Content = multiContent;
                        var response = httpClient.SendAsync(request).Result;
                    }
                }
            }
        }
    }
}
