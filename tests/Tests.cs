using System;
using System.IO;
using System.Runtime.InteropServices;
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
        file.Write("YUV4MPEG2 W16 H16 F25:1 Ip A1:1 C420jpeg\n"u8);
        for (int i = 0; i < seconds * 25; i++)
        {
            file.Write("FRAME\n"u8);
            file.Write(new byte[384]);
        }
        return path;
    }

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
            Assert.Equal(new FileInfo(clip).Length * 8 / 2, prober.GetBitrate());
        }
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
}
