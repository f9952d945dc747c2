/*
 * Tests the speakers and the microphone for the UI. Refresh reads the names of the default output
 * and capture devices. The three play commands send a 1.5-second 660 Hz tone through a
 * mono-to-stereo panner to the left, right or both channels, using a shared-mode WASAPI player
 * that replaces any earlier one. TestMicrophone opens the default communications capture device
 * and starts a capture whose data is thrown away, so that the Windows peak meter reports values. A
 * 60 ms UI timer then polls that meter for ten seconds, tracking level and peak, and FinishMic
 * grades the result. StopMic and StopPlayer release the devices before each new start and on
 * Dispose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Probador de audio y micrófono: reproduce un pitido en el altavoz izquierdo, en el derecho
/// o en los dos, mide el nivel del micrófono predeterminado durante unos segundos con el medidor
/// de Windows y abre la configuración de sonido.
/// </summary>
public sealed partial class AudioTestViewModel : ObservableObject, IDisposable
{
    [ObservableProperty] private string _outputName = "—";
    [ObservableProperty] private string _inputName = "—";
    [ObservableProperty] private string _status;
    [ObservableProperty] private double _micLevel;
    [ObservableProperty] private double _micPeak;
    [ObservableProperty] private bool _isListening;

    public void Refresh()
    {
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            // The output name uses the Multimedia role, while the input uses the Communications
            // role, which is the same device TestMicrophone opens. Errors are only logged, so the
            // names keep their previous values, "—" at first.
            OutputName = enumerator.HasDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia)
                ? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).FriendlyName
                : "Ninguno (no hay altavoces activos)";
            InputName = enumerator.HasDefaultAudioEndpoint(DataFlow.Capture, Role.Communications)
                ? enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications).FriendlyName
                : "Ninguno (no hay micrófono activo)";
        }
        catch (Exception ex) { App.Log(ex); }
    }

    // ========================================================================
    //  Pitido por los altavoces
    // ========================================================================

    private WasapiOut? _player;

    [RelayCommand]
    private void PlayLeft() => Play(left: 1f, right: 0f, "Deberías oir un pitido solo por el altavoz IZQUIERDO.");

    [RelayCommand]
    private void PlayRight() => Play(left: 0f, right: 1f, "Deberías oir un pitido solo por el altavoz DERECHO.");

    [RelayCommand]
    private void PlayBoth() => Play(left: 1f, right: 1f, "Deberías oir un pitido por los dos altavoces.");

    private void Play(float left, float right, string message)
    {
        try
        {
            // Disposing the previous player first means repeated clicks don't stack tones on top
            // of each other.
            StopPlayer();
            // Un seno de 660 Hz (el "beep" de ordenador de toda la vida), al 25 % de volumen para no reventar.
            var tone = new SignalGenerator(44100, 1) { Frequency = 660, Gain = 0.25, Type = SignalGeneratorType.Sin }
                .Take(TimeSpan.FromSeconds(1.5));
            // Each channel volume is either 1 or 0, and that pans the mono tone. PlayLeft, for
            // example, gives left 1 and right 0.
            var panned = new MonoToStereoSampleProvider(tone) { LeftVolume = left, RightVolume = right };
            _player = new WasapiOut(AudioClientShareMode.Shared, 100);
            _player.Init(panned);
            _player.Play();
            // Refresh runs after playback starts, so OutputName shows the device now in use.
            Refresh();
            Status = message;
        }
        catch (Exception ex)
        {
            App.Log(ex);
            Status = "No se ha podido reproducir el sonido: " + ex.Message;
        }
    }

    // ========================================================================
    //  Micrófono: nivel en vivo por el medidor de Windows
    // ========================================================================

    private System.Windows.Threading.DispatcherTimer? _micTimer;
    private MMDevice? _mic;
    private DateTime _micUntil;

    [RelayCommand]
    private void TestMicrophone()
    {
        try
        {
            StopMic();
            using var enumerator = new MMDeviceEnumerator();
            if (!enumerator.HasDefaultAudioEndpoint(DataFlow.Capture, Role.Communications))
            {
                Status = "No hay ningún micrófono activo. Conecta uno o revisa Configuración > Sistema > Sonido.";
                return;
            }
            _mic = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications);
            InputName = _mic.FriendlyName;
            _capture = new WasapiCapture(_mic); // no se lee el audio: solo hace falta abrirlo para que el medidor deje de estar a cero
            _capture.DataAvailable += (_, _) => { };
            _capture.StartRecording();
            MicPeak = 0;
            IsListening = true;
            Status = "Habla o da una palmada: la barra se tiene que mover.";
            // Every timer tick checks this deadline. Ten seconds at 60 ms per tick is about 166
            // readings.
            _micUntil = DateTime.Now.AddSeconds(10);
            _micTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            _micTimer.Tick += (_, _) =>
            {
                // MasterPeakValue runs from 0 to 1 and is scaled to a percentage, so 0.35 becomes
                // 35. If _mic has already been released, the reading is 0.
                double level = (_mic?.AudioMeterInformation.MasterPeakValue ?? 0f) * 100f;
                MicLevel = level;
                MicPeak = Math.Max(MicPeak, level);
                // FinishMic stops the timer, so this is the last tick.
                if (DateTime.Now >= _micUntil) FinishMic();
            };
            _micTimer.Start();
        }
        catch (Exception ex)
        {
            App.Log(ex);
            StopMic();
            // The privacy-settings message is chosen either by the exception type or by that
            // HRESULT. Any other failure shows its own message.
            Status = ex is UnauthorizedAccessException || ex.HResult == unchecked((int)0x80070005)
                ? "Windows no deja usar el micrófono: activalo en Configuración > Privacidad > Micrófono."
                : "No se ha podido abrir el micrófono: " + ex.Message;
        }
    }

    private void FinishMic()
    {
        // Peak is graded in three bands: below 2 means nothing was heard, 2 up to under 10 means
        // the mic is too quiet, and anything higher passes. A peak of 7, for example, gets the
        // low-volume message.
        var peak = MicPeak;
        StopMic();
        Status = peak < 2
            ? "El micrófono no ha captado nada: puede estar silenciado, tapado, desactivado en la privacidad de Windows o ser otro el predeterminado."
            : peak < 10
                ? $"El micrófono funciona pero se oye muy bajo (pico {peak:0}%). Sube su volumen en Configuración > Sonido."
                : $"Micrófono correcto (pico {peak:0}%).";
    }

    private void StopMic()
    {
        // The timer is stopped first so that no tick reads _mic after it has been disposed.
        _micTimer?.Stop();
        _micTimer = null;
        // StopRecording may throw when nothing is recording. The exception is swallowed so that
        // disposal still goes ahead.
        try { _capture?.StopRecording(); } catch { /* nada que parar */ }
        _capture?.Dispose();
        _capture = null;
        _mic?.Dispose();
        _mic = null;
        MicLevel = 0;
        IsListening = false;
    }

    private WasapiCapture? _capture;

    private void StopPlayer()
    {
        try { _player?.Stop(); } catch { /* nada que parar */ }
        _player?.Dispose();
        _player = null;
    }

    [RelayCommand]
    private void OpenSoundSettings() => ReportSender.OpenUrl("ms-settings:sound");

    /// <summary>
    /// Releases the microphone capture and the player. Both stop methods are safe to call when
    /// nothing was started.
    /// </summary>
    public void Dispose()
    {
        StopMic();
        StopPlayer();
    }
}
