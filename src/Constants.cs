namespace com.dorbeza.meposconnect
{
    public class Constants
    {
        /// <summary>
        /// Connection states, as getConnectionStatus returns them.
        /// </summary>
        public class Status
        {
            public const int STATUS_NOT_INITIALISED = -1;
            public const int STATUS_NOT_CONNECTED = 0;
            public const int STATUS_CONNECTED_USB = 1;
            public const int STATUS_CONNECTED_WIFI = 2;
        }

        /// <summary>
        /// The steps of a network configuration, in the order they are reported.
        /// </summary>
        public class ConfigurationCallback
        {
            public const int STEP_INIT_COMMAND_MODE = 1;
            public const int STEP_SENDING_CONFIG = 2;
            public const int STEP_REBOOTING = 3;
            public const int STEP_INIT_NORMAL_MODE = 4;
            public const int STEP_WAITING_COMPLETE = 5;
        }
    }
}
