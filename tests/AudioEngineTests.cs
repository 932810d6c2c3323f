/*
 * Integration tests for AudioEngine on a real OpenAL device. The device's configuration writes the
 * mixed output to a WAV file, so each test can check both the engine's reported state and what was
 * actually mixed. A test initializes the engine, plays clips, generators or spatial voices, and
 * pumps AudioEngine.Update in a sleep loop, since voices only advance and finish there. It then
 * shuts down, which has to happen before ReadHeard opens the file, and analyzes the left channel.
 * All the tests share the static engine and the one output file, so they run one at a time in a
 * single collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ComputeSharp;
using DivisionEngine.Audio;
using Xunit;

namespace DivisionEngine.Tests;

/// <summary>
/// Turning off parallel runs keeps the tests from sharing the static engine and overwriting each
/// other's WAV file.
/// </summary>
[CollectionDefinition(nameof(AudioEngine), DisableParallelization = true)]
public class AudioEngineCollection
{
}

/// <summary>
/// Runs through OpenAL against stubs/alsoft.conf (the README's test command sets ALSOFT_CONF), which
/// writes what the device mixes to openal-out.wav in the working directory.
/// </summary>
[Collection(nameof(AudioEngine))]
public class AudioEngineTests
{
    private const string WavFile = "openal-out.wav";

    /// <summary>
    /// Polls done, pumps the engine and sleeps about 5 ms per step, and gives up silently after the
    /// timeout (5 s by default). A timeout then shows up as a failed assertion in the caller.
    /// </summary>
    private static void UpdateUntil(Func<bool> done, double seconds = 5)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            AudioEngine.Update();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// done never returns true, so this always pumps for the whole period.
    /// </summary>
    private static void UpdateFor(double seconds) => UpdateUntil(() => false, seconds);

    /// <summary>The left channel of the WAV the device wrote, from its first audible sample on.</summary>
    private static float[] ReadHeard()
    {
        byte[] bytes = File.ReadAllBytes(WavFile);
        // A RIFF file starts with a 12-byte header ("RIFF", its size, "WAVE"). Chunks follow, each
        // an 8-byte id and size followed by its body.
        int data = 12;
        while (BitConverter.ToUInt32(bytes, data) != 0x61746164) // "data"
        {
            // Skips one chunk: its 8-byte header plus the body length read from the size field.
            data += 8 + BitConverter.ToInt32(bytes, data + 4);
        }

        // Each frame is 8 bytes, two 32-bit float channels. The count comes from the remaining
        // file length, not from the data chunk's size field.
        int frames = (bytes.Length - data - 8) / 8;
        float[] left = new float[frames];
        for (int i = 0; i < frames; i++)
        {
            // The left sample is the first float of each frame, 8 bytes past the chunk header.
            left[i] = BitConverter.ToSingle(bytes, data + 8 + i * 8);
        }

        // The first sample above 1e-3 marks where sound began, which trims the silence the device
        // wrote before the voice started. An all-quiet file gives an empty array.
        int start = Array.FindIndex(left, s => Math.Abs(s) > 1e-3f);
        return start < 0 ? Array.Empty<float>() : left[start..];
    }

    /// <summary>Plays with a started device until the engine drops the voice, then closes the WAV.</summary>
    private static float PlayAndMeasurePeak(Func<AudioVoice> play)
    {
        // Initialize returns false when OpenAL opens no device, and the message says how to run
        // the tests so that it does.
        Assert.True(AudioEngine.Initialize(), "OpenAL opened no device: run the README's test command.");
        play();
        // Waits until the engine drops the voice, up to the 5 s default.
        UpdateUntil(() => AudioEngine.ActiveVoiceCount == 0);
        // Shutdown has to come before ReadHeard so the device has finished writing the WAV.
        AudioEngine.Shutdown();
        // The samples are wrapped in a 44100 Hz mono clip only to reuse Peak. 44100 is the rate
        // the tests expect the device to write at.
        return new AudioClip("heard", 44100, 1, ReadHeard()).Peak();
    }

    [Fact]
    public void PlayedClipIsHeardAtItsPitchAndFinishesOnce()
    {
        Assert.True(AudioEngine.Initialize());
        Assert.Equal("OpenAL", AudioEngine.BackendName);
        // The 0.6 s clip is at 48000 Hz while the device writes at 44100 Hz, so a 440 Hz reading
        // in the WAV shows the rate was converted.
        AudioVoice voice = AudioEngine.Play(AudioClip.Sine("tone", 48000, 440, 0.6));
        int finished = 0;
        voice.Finished += _ => finished++;

        // After 0.3 s of pumping, voice time is accepted anywhere from 0.1 to 0.5 s to allow for
        // startup latency and sleep jitter.
        UpdateFor(0.3);
        double time = voice.Time;
        Assert.InRange(time, 0.1, 0.5);
        // GetSpectrum analyzes the voice's own samples near its play head, so this needs no device
        // output.
        Assert.InRange(voice.GetSpectrum().DominantFrequency, 420f, 460f);
        UpdateFor(0.1);
        Assert.True(voice.Time > time);
        // Finished must fire exactly once, even though Update keeps running after the voice ends.
        UpdateUntil(() => AudioEngine.ActiveVoiceCount == 0);

        Assert.Equal(0, AudioEngine.ActiveVoiceCount);
        Assert.Equal(1, finished);
        Assert.True(voice.IsFinished);
        Assert.False(voice.IsPlaying);
        AudioEngine.Shutdown();

        float[] heard = ReadHeard();
        // The trimmed recording must cover most of the 0.6 s clip; up to 1 s allows silence
        // written after the voice until shutdown.
        Assert.InRange(heard.Length / 44100.0, 0.55, 1.0);
        // 16384 points at 44100 Hz gives bins about 2.7 Hz wide, fine enough for the ±5 Hz check.
        AudioSpectrum written = AudioAnalyzer.Analyze(heard, 1, 44100, 16384);
        Assert.InRange(written.DominantFrequency, 435f, 445f);
    }

    [Fact]
    public void PlayAtAttenuatesByDistance()
    {
        // Two channels: OpenAL attenuates such a buffer only when the voice asks it to spatialize it.
        float[] tone = AudioClip.Sine("tone", 48000, 440, 0.3).Samples;
        // Copies each mono sample into both channels of an interleaved stereo buffer.
        float[] samples = new float[tone.Length * 2];
        for (int i = 0; i < tone.Length; i++)
        {
            samples[2 * i] = samples[2 * i + 1] = tone[i];
        }

        AudioClip clip = new AudioClip("stereo tone", 48000, 2, samples);
        // Inverse rolloff with MinDistance 1: gain 1/2 two units ahead of the listener, 1/20 at twenty.
        AudioListenerState listener = AudioListenerState.Default;
        listener.Position = new Float3(5f, 0f, 0f);
        // The listener sits at x = 5 and the voice straight ahead along -Z, so the distance to the
        // listener is exactly the argument. The listener is set inside the callback because each
        // run initializes the engine anew.
        float PlayAhead(float distance) => PlayAndMeasurePeak(() =>
        {
            AudioEngine.SetListener(listener);
            return AudioEngine.PlayAt(clip, new Float3(5f, 0f, -distance));
        });

        float near = PlayAhead(2f);
        float far = PlayAhead(20f);
        Assert.True(near > 0.05f);
        // Expected gains 1/20 over 1/2 give a ratio of 0.1, so the ±0.01 band checks the inverse
        // rolloff, whatever the absolute level.
        Assert.InRange(far / near, 0.09f, 0.11f);
    }

    private sealed class SineGenerator(float frequency) : IAudioGenerator
    {
        /// <summary>
        /// The frame counter keeps its value across Generate calls, so the sine's phase continues
        /// from one block to the next without a jump.
        /// </summary>
        private long frame;

        public int SampleRate => 44100;

        public int Channels => 2;

        public void Generate(Span<float> destination, int frameCount)
        {
            for (int i = 0; i < frameCount; i++, frame++)
            {
                // Writes the same value to the left and right slots of each interleaved frame.
                destination[2 * i] = destination[2 * i + 1] = MathF.Sin(2f * MathF.PI * frequency * frame / SampleRate);
            }
        }
    }

    [Fact]
    public void GeneratorPlaysUntilStopped()
    {
        Assert.True(AudioEngine.Initialize());
        AudioVoice voice = AudioEngine.PlayGenerator(new SineGenerator(1000f));
        UpdateFor(0.4);

        // A generator has no end, so only StopAll finishes it.
        Assert.False(voice.IsFinished);
        Assert.Equal(2, voice.Channels);
        Assert.InRange(voice.Time, 0.2, 0.6);
        Assert.InRange(voice.GetSpectrum().DominantFrequency, 980f, 1020f);
        AudioEngine.StopAll();
        Assert.True(voice.IsFinished);
        AudioEngine.Shutdown();
        // 8192 points at 44100 Hz gives bins about 5.4 Hz wide, within the ±10 Hz check.
        Assert.InRange(AudioAnalyzer.Analyze(ReadHeard(), 1, 44100, 8192).DominantFrequency, 990f, 1010f);
    }

    [Fact]
    public void MasterVolumeScalesOutputAndStopAllAndShutdownReleaseVoices()
    {
        AudioClip clip = AudioClip.Sine("tone", 48000, 440, 0.3);
        // Measured at full volume first, so the next run gives a ratio rather than an absolute
        // level.
        float full = PlayAndMeasurePeak(() => AudioEngine.Play(clip));
        // Set before Initialize, and applied to the backend when it starts.
        AudioEngine.MasterVolume = 0.5f;
        float half = PlayAndMeasurePeak(() => AudioEngine.Play(clip));
        Assert.InRange(half / full, 0.45f, 0.55f);

        // MasterVolume clamps to [0, 1]: 3 reads back as 1 and -1 as 0.
        AudioEngine.MasterVolume = 3f;
        Assert.Equal(1f, AudioEngine.MasterVolume);
        AudioEngine.MasterVolume = -1f;
        Assert.Equal(0f, AudioEngine.MasterVolume);
        // Restores full volume so that later tests in this collection are not played quieter.
        AudioEngine.MasterVolume = 1f;

        // Play starts the engine on demand.
        AudioVoice first = AudioEngine.Play(clip, loop: true);
        // Neither Play call was preceded by Initialize; the first one starts the engine, and
        // IsAvailable shows a device opened.
        AudioVoice second = AudioEngine.Play(clip);
        Assert.True(AudioEngine.IsAvailable);
        Assert.Equal(2, AudioEngine.ActiveVoiceCount);
        // StopAll finishes every voice, the looping one included, but leaves the engine
        // initialized.
        AudioEngine.StopAll();
        Assert.Equal(0, AudioEngine.ActiveVoiceCount);
        Assert.True(first.IsFinished && second.IsFinished);
        Assert.True(AudioEngine.IsInitialized);

        // Shutdown also drops voices still playing and puts the backend name back to "Null".
        AudioEngine.Play(clip);
        AudioEngine.Shutdown();
        Assert.Equal(0, AudioEngine.ActiveVoiceCount);
        Assert.False(AudioEngine.IsInitialized);
        Assert.Equal("Null", AudioEngine.BackendName);
    }

    [Fact]
    public void SilentBackendKeepsRealTimeWithoutADevice()
    {
        // With the null backend Initialize returns false, since no device opened, yet the engine
        // counts as initialized and still plays voices silently.
        Assert.False(AudioEngine.Initialize(useNullBackend: true));
        Assert.True(AudioEngine.IsInitialized);
        Assert.False(AudioEngine.IsAvailable);
        Assert.Equal("Null", AudioEngine.BackendName);

        // Without a device, voice time still advances with the wall clock: about 0.2 s after 0.2 s
        // of pumping.
        AudioVoice voice = AudioEngine.Play(AudioClip.Sine("tone", 48000, 440, 0.4));
        int finished = 0;
        voice.Finished += _ => finished++;
        UpdateFor(0.2);
        Assert.InRange(voice.Time, 0.1, 0.3);
        Assert.InRange(voice.GetSpectrum().DominantFrequency, 420f, 460f);

        voice.Pause();
        double paused = voice.Time;
        UpdateFor(0.1);
        Assert.Equal(paused, voice.Time);
        // A paused voice keeps its time and still counts as active.
        Assert.Equal(1, AudioEngine.ActiveVoiceCount);

        // Both handlers add to the same counter. A final count of 1 means the short second voice
        // finished while the paused first voice never did.
        AudioVoice second = AudioEngine.Play(AudioClip.Sine("short", 48000, 440, 0.1));
        second.Finished += _ => finished++;
        UpdateUntil(() => second.IsFinished);
        Assert.Equal(1, finished);
        AudioEngine.Shutdown();
    }

    [Fact]
    public void LoopingVoiceKeepsPlayingAndPauseHoldsIt()
    {
        Assert.True(AudioEngine.Initialize());
        AudioVoice voice = AudioEngine.Play(AudioClip.Sine("tone", 48000, 440, 0.1), loop: true);
        UpdateFor(0.4);
        Assert.False(voice.IsFinished);
        Assert.True(voice.IsPlaying);
        // Looping keeps voice time inside the 0.1 s clip: after 0.4 s it has wrapped rather than
        // grown past the clip's length.
        Assert.InRange(voice.Time, 0.0, 0.1);

        voice.Pause();
        double paused = voice.Time;
        UpdateFor(0.2);
        Assert.False(voice.IsPlaying);
        Assert.False(voice.IsFinished);
        // Pumping while paused must not move the time at all, so the values compare exactly.
        Assert.Equal(paused, voice.Time);
        AudioEngine.Shutdown();
    }
}
