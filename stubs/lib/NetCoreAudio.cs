// Stand-in for NetCoreAudio's Player, a sound device: playing records the file and takes no time.
using System.Threading.Tasks;

namespace NetCoreAudio
{
    public class Player
    {
        public string Playing { get; private set; }

        public Task Play(string fileName)
        {
            Playing = fileName;
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            Playing = null;
            return Task.CompletedTask;
        }
    }
}
