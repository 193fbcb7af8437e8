/*
 * Handles a capture from the ZK fingerprint engine on a background task. The template is matched
 * against the engine's cache database and the owning employee is looked up. That employee's card
 * string is then written to the named pipe and raised through FingerRolled. A failed match shows
 * an error message in the front UI instead.
 */
using LormeDor.Biometric.ApiClient.Models;
using Resto.Front.Api.V4;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZKFPEngXControl;

namespace LormeDor.iiko.Front.Biometric
{
    partial class FingerprintListener : IDisposable
    {
        private ZKFPEngX _ZK;
        private int _zkDBHandle;
        private int _threshold;
        private System.IO.Pipes.NamedPipeClientStream _pipeClient;

        private List<Employee> _employees;

        public event EventHandler<FingerRollEventArgs> FingerRolled;

        public Employee currentEmployee { get; private set; }

        private void ZK_OnCapture(bool ActionResult, object ATemplate)
        {           
            Task.Run(() =>
            {
                int score = 0;
                int processedCount = 0;

                // The engine returns the matched fingerprint id, or -1, and fills in score and
                // processedCount.
                int returnedFP = _ZK.IdentificationInFPCacheDB(_zkDBHandle, ATemplate, ref score, ref processedCount);
                // The score must be strictly greater than _threshold: with a threshold of 10, a
                // score of 10 is rejected and a score of 11 is accepted.
                if (returnedFP != -1 && score > _threshold)
                {
                    // currentEmployee is overwritten on each accepted match, and it becomes null
                    // when no employee owns the returned fingerprint id.
                    currentEmployee = _employees.FirstOrDefault(e => _fingers.Exists(fp => fp.Owner == e.Id && fp.Id == returnedFP));

                    if (currentEmployee != null)
                    {
                        byte[] bytesToSend = Encoding.UTF8.GetBytes(currentEmployee.Card);
                        // The card is sent as UTF-8 bytes, and nothing is written while the pipe
                        // is null.
                        _pipeClient?.Write(bytesToSend, 0, bytesToSend.Length);

                        FingerRolled?.Invoke(this, new FingerRollEventArgs(currentEmployee.Card));

                        
                        PluginContext.Log.Info($"Score: {score}. Rolled {currentEmployee.Card} card");
                    }                        
                }
                else
                {
                    PluginContext.Log.Info($"Score: {score} is not enough. Looks like {returnedFP} FP");

                    PluginContext.Operations.AddErrorMessage("Отпечаток пальца не распознан", "Boimetric");
                }
            });
        }
    }

    public class FingerRollEventArgs : EventArgs
    {
        private readonly string _card;

        public FingerRollEventArgs(string card)
        {
            _card = card;
        }

        public string Text { get { return _card; } }
    }
}
