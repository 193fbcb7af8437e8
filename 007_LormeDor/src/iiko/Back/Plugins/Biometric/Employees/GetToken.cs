using System.IO;
using System.Net;
using System.Text;
using LormeDor.Biometric.ApiClient.NewDTOs;
using Newtonsoft.Json;

namespace LormeDor.iiko.Back.Plugins.Biometric.Employees
{
    public class GetToken
    {
        /// <summary>
        /// Swaps the account email and password for an access token and returns only the access
        /// part of the pair.
        /// </summary>
        public static string Get_Token(string Login, string Pas)
        {
            var request = (HttpWebRequest) WebRequest.Create("https://acs.example/api/0/token/"); // ссылка на токен
            request.Method = "POST"; //метод POST
            request.ContentType = "application/json"; // формат входа
            // Timeout is in milliseconds; 20000 is 20 seconds.
            request.Timeout = 20000; // если запрос превышает 20 секунд - ошибка
            var tokenP = new {email = Login, password = Pas}; // логин и пароль в json
            var jsonTokenP = JsonConvert.SerializeObject(tokenP); // перенести в сереализованный вид
            byte[] dataToken = Encoding.UTF8.GetBytes(jsonTokenP); // средства кодирования в массив байтов UTF-8
            using (Stream t = request.GetRequestStream()) // принимает запросный поток для записи данных
            {
                t.Write(dataToken, 0, dataToken.Length); // запись данных в поток
            }

            // отправка POST запроса, получение ответа (json формат)
            var response = (HttpWebResponse) request.GetResponse(); 
            var jsonO = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var tokenRes = JsonConvert.DeserializeObject<TokenObtainPair>(jsonO); // ответ преобразуется в класс
            return tokenRes.Access; // возвращение упрвляющего ключа
        }
    }
}
