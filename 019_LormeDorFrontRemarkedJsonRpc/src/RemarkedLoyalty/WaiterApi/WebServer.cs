/*
 * OWIN startup for the waiter HTTP API. Before building the pipeline, it makes sure Windows has a
 * URL reservation for the configured port. If the reservation is missing, it adds one through an
 * elevated netsh call, and if that fails the exception leaves Configuration. It then adds a
 * middleware that allows any origin and passes requests to Web API.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Http;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using Microsoft.Owin;
using Owin;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi
{
    public class WebServer
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            CheckAndReservePort();
            var httpConfiguration = new HttpConfiguration();
            // For example, /Remarked/orders/{guid}/loyalty maps to controller Remarked, action
            // orders, id {guid} and name loyalty; the verb then picks the method.
            httpConfiguration.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{action}/{id}/{name}",
                defaults: new { id = RouteParameter.Optional, name = RouteParameter.Optional }
            );

            appBuilder.Use((context, next) =>
             {
                 // Set on every response before the rest of the pipeline runs.
                 context.Response.Headers["Access-Control-Allow-Origin"] = "*";
                 return next();
             });

            appBuilder.UseWebApi(httpConfiguration);
        }

        static void CheckAndReservePort()
        {
            var query = "/c %SystemRoot%\\System32\\netsh.exe http show urlacl";

            var queryResult = SendCommand(query);

            if (!queryResult.Contains($"http://*:{RemarkedPlugin.CurrentPluginSettings.Loyalty.IikoWaiterSettings.Port}/"))
            {

                PluginContext.Log.Warn(string.Format("The port was not previously reserved. Starting reserving port {0}...", RemarkedPlugin.CurrentPluginSettings.Loyalty.IikoWaiterSettings.Port));

                query = $"/c %SystemRoot%\\System32\\netsh.exe http add urlacl url=http://*:{RemarkedPlugin.CurrentPluginSettings.Loyalty.IikoWaiterSettings.Port}/ user={Resource.EveryOne}";

                // Adding a reservation goes through the elevated path, which uses runas with shell
                // execute.
                queryResult = SendElevatedCommand(query);

                PluginContext.Log.Info(queryResult);

                if (!queryResult.Contains(Resource.WaiterPortReservedMessage))
                {
                    // Substring(3) drops the leading "/c " so the log shows the bare netsh
                    // command.
                    PluginContext.Log.Info("Sended command: " + query.Substring(3));
                    // The exception message is netsh's own output.
                    throw new Exception(queryResult);
                }
            }
        }

        static string SendCommand(string command)
        {
            Process p = new Process { StartInfo = { FileName = "cmd", Arguments = command, Verb = "runas", RedirectStandardOutput = true, UseShellExecute = false } };
            p.Start();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return GetResponse(output.Trim());
        }

        static string SendElevatedCommand(string command)
        {
            var outputFile = Path.GetTempFileName();
            try
            {
                // Shell execute cannot redirect output streams, so cmd writes stdout and stderr
                // into the temp file instead.
                Process p = new Process { StartInfo = { FileName = "cmd", Arguments = $"{command} > \"{outputFile}\" 2>&1", Verb = "runas", UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden } };
                p.Start();
                p.WaitForExit();
                return GetResponse(File.ReadAllText(outputFile, Encoding.GetEncoding("Windows-1251")).Trim());
            }
            finally
            {
                // The temp file is deleted even if starting the process or reading the file
                // throws.
                File.Delete(outputFile);
            }
        }

        static string GetResponse(string str)
        {
            // Takes the Windows-1251 bytes of the text and decodes them as IBM866 (both are
            // Cyrillic code pages), which changes which characters the result holds.
            var from = Encoding.GetEncoding("Windows-1251");
            var to = Encoding.GetEncoding("IBM866");
            var outputBuffer = from.GetBytes(str);
            return to.GetString(outputBuffer);
        }

    }
}
