/*
 * Wrapper whose single Info property holds an ItemPrice record.
 */
namespace ZenveNo.signalR {
    public class BoxInfo {
        public ItemPrice Info { get; set; }
    }
}
