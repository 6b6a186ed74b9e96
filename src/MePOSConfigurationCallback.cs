namespace com.dorbeza.meposconnect
{
    /// <summary>
    /// Told of each step of a network configuration (Constants.ConfigurationCallback) and of its end.
    /// </summary>
    public interface MePOSConfigurationCallback
    {
        void onConfigurationProgress(int step, string message);

        void onConfigurationCompleted();
    }
}
