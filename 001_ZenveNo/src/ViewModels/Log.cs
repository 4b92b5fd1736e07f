/*
 * Reactive view-model item holding one log message string given at construction.
 */
using ReactiveUI;
using ZenveNo.ViewModels;

namespace ZenveNo.ViewModels
{
    public class Log : ReactiveObject
    {
        public string message { get; set; }

        public Log(string msg)
        {
            this.message = msg;
        }
    }
}
