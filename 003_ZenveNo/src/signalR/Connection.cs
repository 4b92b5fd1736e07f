/*
 * Declares the Connection type in the signalR namespace. It has no members of its own, so its
 * instances carry no state.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using Avalonia.Threading;
using ZenveNo.Models;
using ZenveNo.Util;
using ReactiveUI;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Reactive.Subjects;
using ZenveNo.Contexts;

namespace ZenveNo.signalR {
    public class Connection {

    }
}
