/*
 * Unit tests for the CPU-side audio analysis and clip playback code. Sine tones of known frequency
 * and amplitude go through AudioAnalyzer, and the tests check where the spectrum peaks, the
 * loudness in decibels and how the energy splits into bass, mid and treble. The clip tests check
 * AudioClip's argument checks, then drive a ClipProvider over a ten-sample ramp, whose values
 * equal their frame indices, so each read shows the exact frame order, including loop wrap-around
 * and clamping.
 */
using System;
using DivisionEngine.Audio;
using Xunit;

namespace DivisionEngine.Tests;

public class AudioAnalysisTests
{
    /// <summary>
    /// Builds a mono sine with sample i equal to amplitude * sin(2π f i / sampleRate); at 1000 Hz
    /// and 48000 Hz one period is 48 samples.
    /// </summary>
    private static float[] Tone(float frequency, int frames, float amplitude = 1f, int sampleRate = 48000)
    {
        float[] samples = new float[frames];
        for (int i = 0; i < frames; i++)
        {
            samples[i] = amplitude * MathF.Sin(2f * MathF.PI * frequency * i / sampleRate);
        }

        return samples;
    }

    [Fact]
    public void AnalyzeReadsAFullScaleToneAtZeroDecibels()
    {
        AudioSpectrum spectrum = AudioAnalyzer.Analyze(Tone(1000f, 2048), 1, 48000);

        // A 2048-point window at 48000 Hz gives bins 23.4375 Hz wide, so ±23.5 Hz allows the peak
        // to land one bin off. 1000 Hz lies at bin 42.67, between bins 42 and 43.
        Assert.InRange(spectrum.DominantFrequency, 1000f - 23.5f, 1000f + 23.5f);
        // A full-scale sine has an RMS of 1/sqrt(2), about -3 dB, and reads about 1 in its bin.
        Assert.InRange(spectrum.LoudnessDb, -3.3f, -2.7f);
        Assert.InRange(spectrum.Peak, 0.99f, 1f);
        // Dividing the frequency by the bin width turns the reported frequency back into a bin
        // index. The lower bound of 0.8 leaves room for leakage, since the tone falls between two
        // bins.
        Assert.InRange(spectrum.Magnitudes[(int)(spectrum.DominantFrequency / (48000f / 2048))], 0.8f, 1.05f);
        // The test expects 1000 Hz to count as mid, 60 Hz as bass and 6000 Hz as treble.
        Assert.True(spectrum.Mid > 0.95f);
        Assert.True(spectrum.Bass < 0.5f && spectrum.Treble < 0.5f);

        AudioSpectrum low = AudioAnalyzer.Analyze(Tone(60f, 2048), 1, 48000);
        AudioSpectrum high = AudioAnalyzer.Analyze(Tone(6000f, 2048), 1, 48000);
        Assert.True(low.Bass > 0.9f && low.Treble < 0.5f);
        Assert.True(high.Treble > 0.95f && high.Bass < 0.5f);
    }

    [Fact]
    public void AnalyzeDownmixesPadsAndFallsBack()
    {
        // A stereo tone in one channel averages to half amplitude, -6 dB in its bin.
        float[] mono = Tone(1000f, 1024);
        // Interleaved stereo puts the left sample at even indices; the right channel stays zero,
        // so the downmix halves the tone.
        float[] stereo = new float[2048];
        for (int i = 0; i < 1024; i++)
        {
            stereo[2 * i] = mono[i];
        }

        // The test expects an FFT size of 1000 and a band count of 0 to be replaced by the
        // analyzer's defaults, not rejected.
        AudioSpectrum padded = AudioAnalyzer.Analyze(stereo, 2, 48000, fftSize: 1000, bandCount: 0);
        Assert.Equal(AudioAnalyzer.DefaultFftSize, padded.FftSize);
        Assert.Equal(AudioAnalyzer.DefaultBandCount, padded.BandCount);
        // The downmix averages the channels, (1 + 0) / 2, so the peak is 0.5.
        Assert.InRange(padded.Peak, 0.49f, 0.5f);
        // Half the window is padding, so RMS drops 3 dB below a 0.5 sine's -9 dB.
        Assert.InRange(padded.LoudnessDb, -12.5f, -11.5f);

        // All-zero input must not give negative infinity dB. The test expects a floor of -120 dB,
        // no dominant frequency and an empty range.
        AudioSpectrum silence = AudioAnalyzer.Analyze(new float[4096], 1, 48000);
        Assert.Equal(-120f, silence.LoudnessDb, 3);
        Assert.Equal(0f, silence.DominantFrequency);
        Assert.Equal(0f, silence.GetRange(0f, 1f));

        // Zero channels cannot be downmixed and must throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => AudioAnalyzer.Analyze(mono, 0, 48000));
    }

    [Fact]
    public void AnalyzeClipReadsTheWindowEndingAtThePlayHead()
    {
        // One second at 48000 Hz: 250 Hz for the first 24000 frames, then 2000 Hz for the rest.
        float[] samples = new float[48000];
        Array.Copy(Tone(250f, 24000), samples, 24000);
        Array.Copy(Tone(2000f, 24000), 0, samples, 24000, 24000);
        AudioClip clip = new AudioClip("steps", 48000, 1, samples);

        // Times 0.0 s and 0.4 s (frame 19200) lie in the 250 Hz half. At 0.0 the test still
        // expects 250 Hz, not silence.
        Assert.InRange(AudioAnalyzer.AnalyzeClip(clip, 0.0).DominantFrequency, 230f, 270f);
        Assert.InRange(AudioAnalyzer.AnalyzeClip(clip, 0.4).DominantFrequency, 230f, 270f);
        Assert.InRange(AudioAnalyzer.AnalyzeClip(clip, 0.9).DominantFrequency, 1980f, 2020f);
        // A play head past the clip's end is expected to read the clip's last window, which is the
        // 2000 Hz part.
        Assert.InRange(AudioAnalyzer.AnalyzeClip(clip, 5.0).DominantFrequency, 1980f, 2020f);
    }
}

public class AudioClipTests
{
    private static float[] Read(ClipProvider provider, int frames)
    {
        float[] block = new float[frames];
        // Read returns how many frames it filled, and the slice drops the unfilled tail, so an
        // exhausted provider gives an empty array.
        return block[..provider.Read(block, frames)];
    }

    [Fact]
    public void ClipChecksItsShape()
    {
        // Sample rate 0 and channel count 0 are out of range. Three samples cannot split into
        // whole two-channel frames, which gives the plain ArgumentException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new AudioClip("x", 0, 1, new float[4]));
        Assert.Throws<ArgumentOutOfRangeException>(() => new AudioClip("x", 48000, 0, new float[4]));
        Assert.Throws<ArgumentException>(() => new AudioClip("x", 48000, 2, new float[3]));

        // A length of zero still gives one frame, two samples for two channels.
        AudioClip silence = AudioClip.Silence("s", 48000, 2, 0);
        Assert.Equal(1, silence.FrameCount);
        Assert.Equal(2, silence.Samples.Length);
        // 0.5 s at 48000 Hz is 24000 frames. The loop end defaults to the frame count, and the
        // peak never exceeds the 0.25 amplitude.
        AudioClip sine = AudioClip.Sine("a", 48000, 440, 0.5, 0.25f);
        Assert.Equal(0.5, sine.Duration, 6);
        Assert.Equal(sine.FrameCount, sine.LoopEndFrame);
        Assert.InRange(sine.Peak(), 0.249f, 0.25f);
    }

    [Fact]
    public void ClipProviderLoopsInsideTheLoopRegion()
    {
        float[] ramp = new float[10];
        for (int i = 0; i < ramp.Length; i++)
        {
            ramp[i] = i;
        }

        // The loop region is start-inclusive and end-exclusive. Frames 2, 3 and 4 repeat after the
        // first pass: 0 1 2 3 4, then 2 3 4, then 2.
        AudioClip clip = new AudioClip("ramp", 1000, 1, ramp) { LoopStartFrame = 2, LoopEndFrame = 5 };
        ClipProvider provider = new ClipProvider(clip) { Loop = true };
        Assert.Equal(new float[] { 0, 1, 2, 3, 4, 2, 3, 4, 2 }, Read(provider, 9));

        // Without Loop the read runs past the region to the clip's end.
        provider.Loop = false;
        // Reset puts the read position back at frame 0. Asking for 12 frames gives only the clip's
        // 10, and the next read gives none.
        provider.Reset();
        Assert.Equal(new float[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, Read(provider, 12));
        Assert.Empty(Read(provider, 9));

        // An empty region plays to the clip's end; an end past the clip is clamped to it.
        clip.LoopEndFrame = 2;
        // With end 2 not past start 2 the region is empty, so no loop is taken from frame 7.
        provider.Position = 7;
        Assert.Equal(new float[] { 7, 8, 9 }, Read(provider, 9));
        // The end of 50 is clamped to the clip's 10 frames, so from frame 9 the loop wraps back to
        // 8: 9 8 9 8.
        clip.LoopStartFrame = 8;
        clip.LoopEndFrame = 50;
        provider.Loop = true;
        provider.Position = 9;
        Assert.Equal(new float[] { 9, 8, 9, 8 }, Read(provider, 4));

        // A region that starts at the clip's end is empty and cannot loop forever.
        clip.LoopStartFrame = 10;
        // Position is clamped to [0, FrameCount]: -3 becomes 0 and 99 becomes 10.
        provider.Position = -3;
        Assert.Equal(0, provider.Position);
        provider.Position = 99;
        Assert.Equal(10, provider.Position);
        // At frame 10 with an empty region nothing is read, rather than spinning on a zero-length
        // loop.
        Assert.Empty(Read(provider, 4));
    }
}
