/*
 * Result shape holding only a success flag and a message string.
 */
namespace ZenveNo.Util {
    public class check_install {

        public bool success { get; set; }
        public string msg { get; set; }
    }
}
