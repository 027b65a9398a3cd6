using System;
using System.Windows.Threading;
using NAudio.CoreAudioApi;

namespace ZalroZa.Services;

/// <summary>
/// Thin wrapper around <see cref="AudioEndpointVolume"/> for the system default audio render device.
/// Exposes the master volume scalar, the mute state, and a single <see cref="Changed"/> event that
/// fires whenever Windows reports a volume or mute change for that device. Callbacks are dispatched
/// to the supplied WPF dispatcher so subscribers can safely update UI.
/// </summary>
public sealed class SystemVolumeService : IDisposable
{
    private readonly MMDeviceEnumerator _enumerator;
    private readonly MMDevice _device;
    private readonly AudioEndpointVolume _endpoint;
    private readonly Dispatcher _dispatcher;

    /// <summary>Raised on the dispatcher thread when the default device's volume or mute state changes.</summary>
    public event EventHandler? Changed;

    /// <param name="dispatcher">Dispatcher used to marshal Windows callbacks back to the UI thread.</param>
    public SystemVolumeService(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
        _enumerator = new MMDeviceEnumerator();
        // The default device is resolved once. If the Windows default changes later, this instance
        // keeps controlling the device captured here.
        _device = _enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        _endpoint = _device.AudioEndpointVolume;
        // Subscribed only after _endpoint is assigned, because the handler is attached to that
        // endpoint.
        _endpoint.OnVolumeNotification += OnVolumeNotification;
    }

    /// <summary>Master volume as a 0..1 scalar. Setting clamps out-of-range input.</summary>
    public float MasterVolume
    {
        get => _endpoint.MasterVolumeLevelScalar;
        // For example, 1.2 is stored as 1 and -0.1 as 0.
        set => _endpoint.MasterVolumeLevelScalar = Math.Clamp(value, 0f, 1f);
    }

    /// <summary>Mute toggle for the same endpoint exposed by <see cref="MasterVolume"/>.</summary>
    public bool IsMuted
    {
        get => _endpoint.Mute;
        set => _endpoint.Mute = value;
    }

    /// <summary>Convenience: flip <see cref="IsMuted"/> to whatever it isn't right now.</summary>
    public void ToggleMute() => IsMuted = !IsMuted;

    /// <summary>
    /// Windows raises this on its own callback thread. BeginInvoke queues the event without
    /// blocking that thread. The payload is ignored, so handlers must re-read MasterVolume and
    /// IsMuted.
    /// </summary>
    private void OnVolumeNotification(AudioVolumeNotificationData data)
        => _dispatcher.BeginInvoke(new Action(() => Changed?.Invoke(this, EventArgs.Empty)));

    /// <summary>Unsubscribes the Windows callback and releases the WASAPI device handles.</summary>
    public void Dispose()
    {
        // Unsubscribe first so that no callback reaches a disposed device.
        _endpoint.OnVolumeNotification -= OnVolumeNotification;
        _device.Dispose();
        _enumerator.Dispose();
    }
}
