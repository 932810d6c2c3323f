/*
 * Drives the engine from a polling loop: one voice plays, AudioEngine.Update runs about every 5 ms
 * until the voice finishes, and a stopwatch limits printing to one line per 100 ms or more.
 */
using System;
using System.Diagnostics;
using System.Threading;
using DivisionEngine.Audio;

// Plays a two-second 440 Hz tone and prints what the voice's spectrum shows while it plays.
AudioEngine.Initialize();
AudioVoice voice = AudioEngine.Play(AudioClip.Sine("A4", 48000, 440, 2.0));
Stopwatch sincePrint = Stopwatch.StartNew();
while (!voice.IsFinished)
{
    AudioEngine.Update();
    if (sincePrint.ElapsedMilliseconds >= 100)
    {
        // Restarting, rather than adding 100 ms, means a late check pushes later prints back
        // instead of bunching them together.
        sincePrint.Restart();
        AudioSpectrum spectrum = voice.GetSpectrum();
        Console.WriteLine($"t={voice.Time:0.00}s  dominant={spectrum.DominantFrequency:0} Hz  loudness={spectrum.LoudnessDb:0.0} dB  " +
                          $"bass={spectrum.Bass:0.00} mid={spectrum.Mid:0.00} treble={spectrum.Treble:0.00}");
    }

    Thread.Sleep(5);
}

Console.WriteLine("Backend: " + AudioEngine.BackendName);
AudioEngine.Shutdown();
