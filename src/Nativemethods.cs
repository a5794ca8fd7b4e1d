/*
 * Declares the entry points of the native SYDAZO library. Each object kind is created by a new_
 * function that returns a typed pointer, queried or steered by functions taking that pointer, and
 * released by its own destructor export, with delete_ taking any pointer. Plugin queries take no
 * handle. Enum parameters and results use the internal SDK enums rather than the public ones.
 */
using System;
using System.Runtime.InteropServices;

namespace SYDAZO
{
    /// <summary>
    /// These structs have no fields and serve only as pointee types, so a GPUUtils pointer cannot
    /// be passed where a Transcoder pointer is expected.
    /// </summary>
    public struct GPUUtils { }
    public struct VProber { }
    public struct Player { }
    public struct Transcoder { }
}

namespace EvleLin
{
    /// <summary>
    /// unsafe lets these declarations use raw pointer types for the handles.
    /// </summary>
    internal static unsafe class Nativemethods
    {
        [DllImport("SYDAZO")] public static extern void delete_(void* pointer);

        [DllImport("SYDAZO")] public static extern SYDAZO.GPUUtils* new_GPUUtils();
        [DllImport("SYDAZO")] public static extern int GetGPUCount(SYDAZO.GPUUtils* gpus);
        /// <summary>
        /// Returns a pointer to a UTF-8 string that callers read with PtrToStringUTF8. The tests
        /// expect IntPtr.Zero for index 2 when the count is 2.
        /// </summary>
        [DllImport("SYDAZO")] public static extern IntPtr GetGPUDescription(SYDAZO.GPUUtils* gpus, int index);
        [DllImport("SYDAZO")] public static extern void Instance_GPUUtils_Dtor(SYDAZO.GPUUtils* gpus);

        [DllImport("SYDAZO")] public static extern SYDAZO.VProber* new_VProber(string url);
        [DllImport("SYDAZO")] public static extern long GetDuration(SYDAZO.VProber* prober);
        [DllImport("SYDAZO")] public static extern long GetBitrate(SYDAZO.VProber* prober);
        [DllImport("SYDAZO")] public static extern void Instance_VProber_Dtor(SYDAZO.VProber* prober);

        [DllImport("SYDAZO")] public static extern int PluginUtils_GetMetaDataAssemblyCount();
        /// <summary>
        /// The tests expect an index past the count to come back as -1, which matches no declared
        /// member.
        /// </summary>
        [DllImport("SYDAZO")] public static extern SYDAZOMetaDataAssemblyType PluginUtils_GetMetaDataAssemblyType(int index);
        [DllImport("SYDAZO")] public static extern int PluginUtils_GetMetaDataProviderCount();
        [DllImport("SYDAZO")] public static extern SYDAZOMetaDataProviderType PluginUtils_GetMetaDataProviderType(int index);

        [DllImport("SYDAZO")] public static extern SYDAZO.Player* new_Player(Player.InitParameter param);
        [DllImport("SYDAZO")] public static extern void Player_Dtor(SYDAZO.Player* player);

        /// <summary>
        /// The four overloads share one managed name and are told apart by parameter type.
        /// EntryPoint binds each to its own export, since native exports cannot be overloaded.
        /// </summary>
        [DllImport("SYDAZO", EntryPoint = "new_Transcoder_TranscodeInternalIO")]
        public static extern SYDAZO.Transcoder* new_Transcoder(Transcoder.InitParameterTranscodeInternalIO param);
        [DllImport("SYDAZO", EntryPoint = "new_Transcoder_TranscodeCustomIO")]
        public static extern SYDAZO.Transcoder* new_Transcoder(Transcoder.InitParameterTranscodeCustomIO param);
        [DllImport("SYDAZO", EntryPoint = "new_Transcoder_CopyInternalIO")]
        public static extern SYDAZO.Transcoder* new_Transcoder(Transcoder.InitParameterCopyInternalIO param);
        [DllImport("SYDAZO", EntryPoint = "new_Transcoder_CopyCustomIO")]
        public static extern SYDAZO.Transcoder* new_Transcoder(Transcoder.InitParameterCopyCustomIO param);
        [DllImport("SYDAZO")] public static extern void Transcoder_Dtor(SYDAZO.Transcoder* transcoder);
        /// <summary>
        /// The suffix keeps this export apart from the VProber GetDuration export. The tests read
        /// the duration and position in milliseconds.
        /// </summary>
        [DllImport("SYDAZO")] public static extern long GetDuration_Transcoder(SYDAZO.Transcoder* transcoder);
        [DllImport("SYDAZO")] public static extern long GetPosition_Transcoder(SYDAZO.Transcoder* transcoder);
        [DllImport("SYDAZO")] public static extern long GetCurrentFramerate(SYDAZO.Transcoder* transcoder);
        [DllImport("SYDAZO")] public static extern void WindowResize(SYDAZO.Transcoder* transcoder, int width, int height);
        /// <summary>
        /// U1 marshals the bool as a single byte instead of the default four-byte form, and the
        /// tests expect Pause(false) to arrive as 0.
        /// </summary>
        [DllImport("SYDAZO")] public static extern void Pause(SYDAZO.Transcoder* transcoder, [MarshalAs(UnmanagedType.U1)] bool is_pause);
        [DllImport("SYDAZO")] public static extern void Refresh(SYDAZO.Transcoder* transcoder);
        [DllImport("SYDAZO")] public static extern void LanguageSwitch(SYDAZO.Transcoder* transcoder, SYDAZOLanguage language);
        [DllImport("SYDAZO")] public static extern void OsdSwitch(SYDAZO.Transcoder* transcoder, JAVOSDOperator osd_flags);
        [DllImport("SYDAZO")] public static extern void ScrewSlantCorrectionSwitch(SYDAZO.Transcoder* transcoder, SYDAZOScrewSlantCorrectionType type);
        [DllImport("SYDAZO")] public static extern void TriggerTargetLock(SYDAZO.Transcoder* transcoder, uint center_x_in_window, uint center_y_in_window);
        [DllImport("SYDAZO")] public static extern void TriggerViewAngleControl(SYDAZO.Transcoder* transcoder, SYDAZOViewAngleControlType type);
        /// <summary>
        /// The percents are signed, and the tests expect -30 to arrive unchanged.
        /// </summary>
        [DllImport("SYDAZO")] public static extern void TriggerGimbalPoseControl(SYDAZO.Transcoder* transcoder, int gimbal_pose_percent_x, int gimbal_pose_percent_y);
    }
}
