using QUANONEX.Scanner.Biz.Socket;

namespace QUANONEX.Scanner.Biz
{
    public class biz_engine_prepare
    {
        /// <summary>
        /// Marks the scan begun before Acquire, for scans without the source's own window:
        /// twain32_events cancels every page while scan_state is false.
        /// </summary>
        public static void prepare()
        {
            config_environment.scan_state = true;
            config_environment.scan_state_socket = true;
            engine_twain32.first_state = true;
            biz_scanHistory.start_new();
        }
    }
}
