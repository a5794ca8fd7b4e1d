using System;
using System.Runtime.InteropServices;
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
return 0;
