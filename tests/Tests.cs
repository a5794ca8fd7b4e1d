/*
 * xUnit tests drive the wrappers against the native library using synthetic clips written to the
 * temp directory. Helpers build raw clips, probe durations, collect bytes handed out by data
 * callbacks and block on stop callbacks with a timeout. The tests cover GPU and plugin listing,
 * probing, and transcoding and copying to files and to callbacks. They also cover reported
 * positions and frame rates, pausing, steering values as the library records them, error codes and
 * real-time playback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using EvleLin;
using Xunit;

// One class, so that the tests run one after another.
public class Tests
{
    // A raw 16x16 video of 25 fps, as many seconds long as asked.
    static string Clip(double seconds)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".y4m");
        using var file = File.Create(path);
        // This header describes a 16x16 4:2:0 stream at 25 fps and is 41 bytes long.
        file.Write("YUV4MPEG2 W16 H16 F25:1 Ip A1:1 C420jpeg\n"u8);
        // The loop writes seconds * 25 frames, so Clip(2) gives 50 frames and a file of 41 + 50 *
        // (6 + 384) = 19541 bytes.
        for (int i = 0; i < seconds * 25; i++)
        {
            file.Write("FRAME\n"u8);
            // Each frame holds 384 zero bytes: 256 luma bytes plus two 64-byte chroma planes.
            file.Write(new byte[384]);
        }
        return path;
    }

    static long Probe(string path)
    {
        using var prober = new VProber(path);
        return prober.GetDuration();
    }

    static void Append(MemoryStream to, IntPtr data, int size)
    {
        var bytes = new byte[size];
        Marshal.Copy(data, bytes, 0, size);
        to.Write(bytes);
    }

    // Starts a transcoder that signals its end through the StopCallback it is given, and waits for that end.
    static void Run(Func<Transcoder.StopCallback, Transcoder> start)
    {
        using var done = new ManualResetEventSlim();
        // The transcoder is disposed even when the 10-second wait fails the assert.
        using (start(_ => done.Set()))
            Assert.True(done.Wait(10000));
    }

    // Starts a transcode of the clip that pauses itself at its first position.
    static Transcoder StartPaused(string clip, ManualResetEventSlim done)
    {
        // The variable is assigned before the lambda so the lambda can capture it. The callback
        // still waits on created, because it may run before the constructor has returned and the
        // assignment is done.
        Transcoder transcoder = null;
        var created = new ManualResetEventSlim();
        var paused = new ManualResetEventSlim();
        transcoder = new Transcoder(new Transcoder.InitParameterTranscodeInternalIO
        {
            in_major_url = clip, out_url = clip + ".nut", stoped_callback = _ => done.Set(),
            position_callback = (position, _) =>
            {
                // Only the first position pauses the transcoder, and later positions return at
                // once.
                if (paused.IsSet) return;
                created.Wait();
                transcoder.Pause(true);
                paused.Set();
            },
        });
        created.Set();
        Assert.True(paused.Wait(5000));
        return transcoder;
    }

    [DllImport("SYDAZO")] static extern IntPtr StandIn_LastCall();

    [Fact]
    public void ListsTheGPUsNamedInTheEnvironment()
    {
        using var gpus = new GPUUtils();
        Assert.Equal(2, gpus.GetGPUCount());
        Assert.Equal("Stand-in GPU 0", Marshal.PtrToStringUTF8(gpus.GetGPUDescription(0)));
        Assert.Equal("Stand-in GPU 1", Marshal.PtrToStringUTF8(gpus.GetGPUDescription(1)));
        Assert.Equal(IntPtr.Zero, gpus.GetGPUDescription(2));
    }

    [Fact]
    public void ProbesDurationAndBitrate()
    {
        string clip = Clip(2);
        using (var prober = new VProber(clip))
        {
            Assert.Equal(2000, prober.GetDuration());
            // The bitrate is the file's bits over the 2-second duration: 19541 * 8 / 2 = 78164
            // bit/s.
            Assert.Equal(new FileInfo(clip).Length * 8 / 2, prober.GetBitrate());
        }
        // A missing file still yields a prober, and its duration and bitrate are both 0.
        using var missing = new VProber(clip + ".missing");
        Assert.Equal(0, missing.GetDuration());
        Assert.Equal(0, missing.GetBitrate());
    }

    [Fact]
    public void ListsTheMetadataPlugins()
    {
        Assert.Equal(2, PluginUtils.GetMetaDataAssemblyCount());
        Assert.Equal(MetaDataAssemblyType.SEI, PluginUtils.GetMetaDataAssemblyType(0));
        Assert.Equal(MetaDataAssemblyType.KLV, PluginUtils.GetMetaDataAssemblyType(1));
        Assert.Equal(-1, (int)PluginUtils.GetMetaDataAssemblyType(2));
        Assert.Equal(2, PluginUtils.GetMetaDataProviderCount());
        Assert.Equal(MetaDataProviderType.Stream, PluginUtils.GetMetaDataProviderType(0));
        Assert.Equal(MetaDataProviderType.GroundControl, PluginUtils.GetMetaDataProviderType(1));
    }

    [Fact]
    public void TranscodesToAFileAndToTheCallback()
    {
        string clip = Clip(2);
        Run(stop => new Transcoder(new Transcoder.InitParameterTranscodeInternalIO { in_major_url = clip, out_url = clip + ".nut", stoped_callback = stop }));
        // The range allows one 40 ms frame either way around 2000 ms.
        Assert.InRange(Probe(clip + ".nut"), 1960, 2040);
        Run(stop => new Transcoder(new Transcoder.InitParameterTranscodeInternalIO
        {
            in_major_url = clip, out_url = clip + ".part.nut", start_time_percent = 25, end_time_percent = 75, stoped_callback = stop,
        }));
        // 25% to 75% of 2000 ms keeps 500 to 1500 ms, so the output should last about 1000 ms.
        Assert.InRange(Probe(clip + ".part.nut"), 960, 1040);
        var data = new MemoryStream();
        // Custom IO hands the muxed nut bytes to the callback, and written out in order they form
        // a file that probes like the first output.
        Run(stop => new Transcoder(new Transcoder.InitParameterTranscodeCustomIO
        {
            in_major_url = clip, out_format_name = "nut", stoped_callback = stop,
            remux_data_callback = (bytes, size, _) => Append(data, bytes, size),
        }));
        File.WriteAllBytes(clip + ".data.nut", data.ToArray());
        Assert.InRange(Probe(clip + ".data.nut"), 1960, 2040);
    }

    [Fact]
    public void CopiesEachStreamToItsFileAndToTheCallback()
    {
        string major = Clip(2), sub = Clip(1);
        Run(stop => new Transcoder(new Transcoder.InitParameterCopyInternalIO
        {
            in_major_url = major, in_sub_url = sub, out_major_url = major + ".nut", out_sub_url = sub + ".nut", stoped_callback = stop,
        }));
        Assert.InRange(Probe(major + ".nut"), 1960, 2040);
        Assert.InRange(Probe(sub + ".nut"), 960, 1040);
        // GetOrAdd creates one MemoryStream per URL the callback names, the first time that URL
        // appears.
        var data = new ConcurrentDictionary<string, MemoryStream>();
        Run(stop => new Transcoder(new Transcoder.InitParameterCopyCustomIO
        {
            in_major_url = major, in_sub_url = sub, out_format_name = "nut", stoped_callback = stop,
            remux_data_callback = (bytes, size, url, _) => Append(data.GetOrAdd(Marshal.PtrToStringUTF8(url), _ => new()), bytes, size),
        }));
        // The callback's URL is the input path, so each input maps to its own stream.
        Assert.Equal(new[] { major, sub }.Order(), data.Keys.Order());
        File.WriteAllBytes(sub + ".data.nut", data[sub].ToArray());
        Assert.InRange(Probe(sub + ".data.nut"), 960, 1040);
    }

    [Fact]
    public void ReportsDurationPositionsAndFrameRate()
    {
        string clip = Clip(2);
        var positions = new List<long>();
        var rates = new HashSet<long>();
        int stops = 0;
        using var done = new ManualResetEventSlim();
        using (var transcoder = new Transcoder(new Transcoder.InitParameterTranscodeInternalIO
        {
            in_major_url = clip, out_url = clip + ".nut",
            position_callback = (position, _) => positions.Add(position),
            frame_rate_callback = (rate, _) => rates.Add(rate),
            stoped_callback = _ => { stops++; done.Set(); },
        }))
        {
            Assert.True(done.Wait(10000));
            Assert.Equal(2000, transcoder.GetDuration());
            Assert.Equal(25, transcoder.GetCurrentFramerate());
            // 50 frames at 25 fps give positions 0, 40, ..., 1960 ms, one per frame in order.
            // GetPosition then holds the last of these, 49 * 40 = 1960.
            Assert.Equal(Enumerable.Range(0, 50).Select(frame => frame * 40L), positions);
            Assert.Equal(1960, transcoder.GetPosition());
        }
        // Every reported rate is 25, and the stop callback ran once.
        Assert.Equal(new long[] { 25 }, rates);
        Assert.Equal(1, stops);
    }

    [Fact]
    public void PauseHoldsTheTranscodeAndDisposeEndsIt()
    {
        string clip = Clip(2);
        using var done = new ManualResetEventSlim();
        using (var transcoder = StartPaused(clip, done))
        {
            // While paused, no stop arrives within 300 ms and the position stays at the first
            // frame.
            Assert.False(done.Wait(300));
            Assert.Equal(0, transcoder.GetPosition());
            transcoder.Pause(false);
            // The bool reaches the native Pause as 0.
            Assert.Equal("Pause 0", Marshal.PtrToStringUTF8(StandIn_LastCall()));
            Assert.True(done.Wait(5000));
            Assert.Equal(1960, transcoder.GetPosition());
        }
        // Disposing a paused transcoder must fire the stop callback before Dispose returns.
        done.Reset();
        StartPaused(clip, done).Dispose();
        Assert.True(done.IsSet);
    }

    [Fact]
    public void SteeringReachesTheEngineWithTheNativeValues()
    {
        string clip = Clip(1);
        using var transcoder = new Transcoder(new Transcoder.InitParameterTranscodeInternalIO { in_major_url = clip, out_url = clip + ".nut" });
        // Each call is paired with the text the library records for it. The out-of-range enum
        // values show which native value each one falls back to.
        var calls = new (Action, string)[]
        {
            (() => transcoder.WindowResize(640, 480), "WindowResize 640 480"),
            (() => transcoder.Refresh(), "Refresh"),
            (() => transcoder.LanguageSwitch(Language.Korean), "LanguageSwitch 2"),
            (() => transcoder.LanguageSwitch((Language)9), "LanguageSwitch 0"),
            (() => transcoder.OsdSwitch(OSDOperator.FullOff), "OsdSwitch 3"),
            (() => transcoder.OsdSwitch((OSDOperator)9), "OsdSwitch 2"),
            (() => transcoder.ScrewSlantCorrectionSwitch(ScrewSlantCorrectionType.Off), "ScrewSlantCorrectionSwitch 2"),
            (() => transcoder.ScrewSlantCorrectionSwitch((ScrewSlantCorrectionType)9), "ScrewSlantCorrectionSwitch 0"),
            (() => transcoder.TriggerTargetLock(10, 20), "TriggerTargetLock 10 20"),
            (() => transcoder.TriggerViewAngleControl(ViewAngleControlType.ViewAngleStop), "TriggerViewAngleControl 2"),
            (() => transcoder.TriggerViewAngleControl((ViewAngleControlType)9), "TriggerViewAngleControl 0"),
            (() => transcoder.TriggerGimbalPoseControl(-30, 40), "TriggerGimbalPoseControl -30 40"),
        };
        foreach (var (call, expected) in calls)
        {
            call();
            Assert.Equal(expected, Marshal.PtrToStringUTF8(StandIn_LastCall()));
        }
    }

    [Fact]
    public void FailuresAreReported()
    {
        string clip = Clip(1), full = clip + ".full.nut";
        var codes = new List<ErrorCode>();
        Transcoder.OpenCallback open = (code, desc, _) => codes.Add(code);
        // Writes to /dev/full fail with no space left, so the run should report StreamError
        // through error_hander and still stop.
        File.CreateSymbolicLink(full, "/dev/full");
        Run(stop => new Transcoder(new Transcoder.InitParameterTranscodeInternalIO
        {
            in_major_url = clip, out_url = full, error_hander = (code, desc, _) => codes.Add(code), stoped_callback = stop,
        }));
        // A missing input gives OpenInputFailed through the open callback and leaves every getter
        // at 0.
        using (var transcoder = new Transcoder(new Transcoder.InitParameterTranscodeInternalIO { in_major_url = clip + ".missing", out_url = clip + ".nut", open_callback = open }))
        {
            Assert.Equal(0, transcoder.GetDuration());
            Assert.Equal(0, transcoder.GetPosition());
            Assert.Equal(0, transcoder.GetCurrentFramerate());
        }
        // An output in a directory that does not exist gives OpenOutputFailed.
        using (new Transcoder(new Transcoder.InitParameterTranscodeInternalIO { in_major_url = clip, out_url = clip + ".missing/out.nut", open_callback = open })) { }
        // The first run has no open callback, so only its stream error appears ahead of the two
        // open failures.
        Assert.Equal(new[] { ErrorCode.StreamError, ErrorCode.OpenInputFailed, ErrorCode.OpenOutputFailed }, codes);
    }

    [Fact]
    public void PlaysAtRealTimeUntilTheEndOrDispose()
    {
        string clip = Clip(1);
        var codes = new List<ErrorCode>();
        using var stopped = new ManualResetEventSlim();
        Player.InitParameter Play(string url) => new()
        {
            major_url = url, open_callback = (code, desc, _) => codes.Add(code), stop_callback = _ => stopped.Set(),
        };
        var clock = Stopwatch.StartNew();
        using (new Player(Play(clip)))
            Assert.True(stopped.Wait(5000));
        // A 1-second clip played at real time takes at least 800 ms.
        Assert.InRange(clock.ElapsedMilliseconds, 800, 5000);
        stopped.Reset();
        clock.Restart();
        // Disposing right away stops playback, so the stop callback has run when Dispose returns,
        // well under 800 ms.
        new Player(Play(clip)).Dispose();
        Assert.True(stopped.IsSet);
        Assert.InRange(clock.ElapsedMilliseconds, 0, 800);
        new Player(Play(clip + ".missing")).Dispose();
        // The two plays of the clip open with Success, and the missing file gives OpenInputFailed.
        Assert.Equal(new[] { ErrorCode.Success, ErrorCode.Success, ErrorCode.OpenInputFailed }, codes);
    }
}
