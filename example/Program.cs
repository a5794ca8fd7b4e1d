/*
 * Command-line example that takes an input and an output path, prints each GPU's description, the
 * metadata plugin types and the input's duration and bitrate, then transcodes the input into the
 * output. Positions are printed over one another on a single line. The program exits with 2 on bad
 * usage, 1 when opening reports a failure, and 0 after the stop callback has fired.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using EvleLin;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- IN OUT");
    return 2;
}
using (var gpus = new GPUUtils())
{
    for (int i = 0; i < gpus.GetGPUCount(); i++)
        Console.WriteLine($"GPU {i}: {Marshal.PtrToStringUTF8(gpus.GetGPUDescription(i))}");
}
for (int i = 0; i < PluginUtils.GetMetaDataAssemblyCount(); i++)
    Console.WriteLine($"metadata assembly plugin: {PluginUtils.GetMetaDataAssemblyType(i)}");
for (int i = 0; i < PluginUtils.GetMetaDataProviderCount(); i++)
    Console.WriteLine($"metadata provider plugin: {PluginUtils.GetMetaDataProviderType(i)}");
using (var prober = new VProber(args[0]))
    Console.WriteLine($"{args[0]}: {prober.GetDuration()} ms, {prober.GetBitrate()} bit/s");

// The open callback stores the code it receives here. The check after construction reads it once
// the constructor returns, and still sees Success if no callback has run by then.
var opened = ErrorCode.Success;
using var done = new ManualResetEventSlim();
var param = new Transcoder.InitParameterTranscodeInternalIO
{
    in_major_url = args[0],
    out_url = args[1],
    open_callback = (code, desc, _) => Console.WriteLine($"open: {opened = code} {Marshal.PtrToStringUTF8(desc)}"),
    position_callback = (position, _) => Console.Write($"\rposition: {position} ms"),
    stoped_callback = _ => done.Set(),
};
using (var transcoder = new Transcoder(param))
{
    if (opened != ErrorCode.Success)
        return 1;
    // Waits without a timeout for the stop callback to set the event.
    done.Wait();
    Console.WriteLine($"\n{args[1]}: {transcoder.GetPosition()} of {transcoder.GetDuration()} ms at {transcoder.GetCurrentFramerate()} fps");
}
return 0;
