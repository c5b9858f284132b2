using Core.FE.Managers.Abstractions.Interfaces;

using Plugin.PushNotification;

namespace StoreApp.IXVANO.Droid.Services;

/// <summary>
/// The device's push registration: the token comes from the plugin (OnTokenRefresh); registering takes it up, the topics
/// subscribed to are kept, unregistering drops both.
/// </summary>
sealed class PushNotificationManager : IPushNotificationManager
{
    private readonly HashSet<string> _topics = new();
    private string? _refreshedToken;

    public PushNotificationManager()
    {
        // The plugin can raise this before RegisterForPush; the token waits in _refreshedToken
        // until registering takes it up.
        CrossPushNotification.Current.OnTokenRefresh += (_, e) => _refreshedToken = e.Token;
    }

    public string Token { get; private set; } = string.Empty;

    public Task<string> GetTokenAsync() => Task.FromResult(_refreshedToken ?? Token);

    public Task RegisterForPush()
    {
        // If no new token has arrived since, the registered token stays as it is.
        Token = _refreshedToken ?? Token;
        return Task.CompletedTask;
    }

    public Task SubscribeAsync(string topic)
    {
        // A topic subscribed twice is kept only once.
        _topics.Add(topic);
        return Task.CompletedTask;
    }

    public Task UnregisterForPush(bool unregisterFromService = true, bool unregisterFromServer = true)
    {
        _topics.Clear();
        // When this is false, only the topics are dropped and the token is kept.
        if (unregisterFromService)
        {
            Token = string.Empty;
            _refreshedToken = null;
        }
        return Task.CompletedTask;
    }

    /// <summary>Notifications need no runtime permission before Android 13; the app's manifest asks for none.</summary>
    public Task<bool> CheckNotificationPermission() => Task.FromResult(true);
}
