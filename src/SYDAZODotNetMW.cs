/*
 * Wraps native player, transcoder, prober and GPU-utility objects in managed classes. Each wrapper
 * constructor gets a native pointer from Nativemethods and keeps it in a private field, and
 * instance methods pass that pointer back into Nativemethods. Dispose runs the type-specific Dtor
 * and then delete_, and clears the field, so later calls see null. Player and Transcoder also
 * declare sequential-layout parameter classes and delegate types that are handed over whole at
 * construction. PluginUtils forwards static count and type queries, and Config returns null for
 * both paths.
 */
using System;
using System.Runtime.InteropServices;


namespace EvleLin
{
    /// <summary>
    /// Owns one native GPU-utility object from construction until Dispose. GetGPUCount and
    /// GetGPUDescription forward the pointer without a null check, so after Dispose they pass null
    /// to the native side.
    /// </summary>
    public class GPUUtils : IDisposable
    {
        /// <summary>
        /// Set in the constructor and set back to null only by ReleaseUnmanagedResources; a null
        /// value marks the instance as released.
        /// </summary>
        unsafe private SYDAZO.GPUUtils*  _NativeGPUUtils;

        public unsafe GPUUtils()
        {
            this._NativeGPUUtils = Nativemethods.new_GPUUtils();
        }

        public unsafe int GetGPUCount()
        {
            return Nativemethods.GetGPUCount(this._NativeGPUUtils);
        }

        /// <summary>
        /// The description comes back as a raw IntPtr and is not turned into a managed string here;
        /// the index is forwarded without range checking against GetGPUCount.
        /// </summary>
        public unsafe IntPtr GetGPUDescription(int index)
        {
            return Nativemethods.GetGPUDescription(this._NativeGPUUtils, index);
        }

        unsafe private void ReleaseUnmanagedResources()
        {
            // Reads the field into a local first so the null test and both native calls use the
            // same pointer value.
            SYDAZO.GPUUtils*  pointer = this._NativeGPUUtils;
                if(pointer != null)
                {
                    // Runs the native Dtor before delete_ frees the memory, so the object is torn
                    // down before its storage goes away.
                    Nativemethods.Instance_GPUUtils_Dtor(pointer);
                    Nativemethods.delete_(pointer);
                    // Clearing the field makes a second Dispose skip both native calls instead of
                    // freeing the same pointer twice.
                    this._NativeGPUUtils = null;
                }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Native memory is released only on the disposing path; a call with false does
            // nothing.
            if(disposing)
            {
                this.ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Runs after the release, so the runtime is told to skip finalization only once the
            // native object is gone.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Probes a media source named by url when constructed. Once disposed, GetDuration and
    /// GetBitrate return 0 instead of calling native code.
    /// </summary>
    public class VProber : IDisposable
    {
        unsafe private SYDAZO.VProber* _NativeProber;

        public unsafe VProber(String url)
        {
            // The url string is handed straight to the native constructor with no null or format
            // check here.
            this._NativeProber = Nativemethods.new_VProber(url);
        }

        unsafe private void ReleaseUnmanagedResources()
        {
            SYDAZO.VProber*  pointer = this._NativeProber;
                if(pointer != null)
                {
                    // Same teardown order as GPUUtils: Dtor, then delete_, then the field is
                    // cleared so a repeated Dispose does nothing.
                    Nativemethods.Instance_VProber_Dtor(pointer);
                    Nativemethods.delete_(pointer);
                    this._NativeProber = null;
                }
        }

        public unsafe long GetDuration()
        {
            SYDAZO.VProber* ptr = this._NativeProber;
            // The null test makes a disposed prober report 0; for example, calling GetDuration
            // after Dispose yields 0L and makes no native call.
            return  (ptr != null)  ?  Nativemethods.GetDuration(ptr)  :  0;
        }

        public unsafe long GetBitrate()
        {
            SYDAZO.VProber* ptr = this._NativeProber;
            return  (ptr != null)  ?  Nativemethods.GetBitrate(ptr)  :  0;
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                this.ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

       
    }

    /// <summary>
    /// Both getters return null, so callers must handle a null path.
    /// </summary>
    public class Config
    {
        public static String GetOutPath()
        {
            return null;
        }

        public static String GetConfigPath()
        {
            return null;
        }
    }

    /// <summary>
    /// Exposes counts paired with indexed type lookups. The native int is cast straight to the enum
    /// without validation, so a value that matches no member still comes back as that numeric enum
    /// value.
    /// </summary>
    public class PluginUtils
    {
        public static int GetMetaDataAssemblyCount()
        {
            return Nativemethods.PluginUtils_GetMetaDataAssemblyCount();
        }

        public static MetaDataAssemblyType GetMetaDataAssemblyType(int index)
        {
            return (MetaDataAssemblyType)Nativemethods.PluginUtils_GetMetaDataAssemblyType(index);
        }

        public static int GetMetaDataProviderCount()
        {
            return Nativemethods.PluginUtils_GetMetaDataProviderCount();
        }

        public static MetaDataProviderType GetMetaDataProviderType(int index)
        {
            return (MetaDataProviderType)Nativemethods.PluginUtils_GetMetaDataProviderType(index);
        }
    }

    public class  Player: IDisposable
    {
        /// <summary>
        /// Sequential layout means the native side reads these fields in declaration order, so
        /// reordering, inserting or removing a field changes what it sees.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameter
        {
            /// <summary>
            /// The aspect ratio defaults to 1:1; every field without an initializer starts as zero,
            /// false or null.
            /// </summary>
            public int aspect_ratio_num = 1;
            public int aspect_ratio_den = 1;

            public string uav_id;
            public bool have_major_stream;
            public bool have_sub_stream;
            public string major_url;
            public string sub_url;
            public string ground_control_remote_addr;
            public ushort ground_control_remote_port;
            public int device_index;
            public IntPtr window_handle;
            public Language language;
            public OSDOperator osd_flags;
            public RtspTransport rtsp_transport_protocol;
            public ScrewSlantCorrectionType screw_slant_correction_flag;
            public CoordDisplayModel coord_diaplay_model;
            public GunTargetDisplayModel gun_target_display_model;
            public CoordDisplayModel launch_coord_system_type;
            public CoordDisplayModel target_coord_system_type;
            public double launch_coord_lon;
            public double launch_coord_lat;
            public double launch_coord_hmsl;
            public double coord_model_target_coord_lon;
            public double coord_model_target_coord_lat;
            public double coord_model_target_coord_hmsl;
            public double target_coord_lon;
            public double target_coord_lat;
            public double target_coord_hmsl;
            public double shooting_angle;
            /// <summary>
            /// Each callback field has a matching user_data IntPtr field further down, in the same
            /// order as the callbacks.
            /// </summary>
            public OpenCallback open_callback;
            public OpenCallback gb_send_rtp_open_callback;
            public ErrorHandler error_handler;
            public AdditionalDataCallback additional_data_callback;
            public HDSnapShotDataCallback hd_snapshot_data_callback;
            public SDSnapShotDataCallback sd_snapshot_data_callback;
            public StopCallback stop_callback;
            public IntPtr open_user_data;
            public IntPtr gb_send_rtp_open_user_data;
            public IntPtr error_handler_user_data;
            public IntPtr additional_data_user_data;
            public IntPtr hd_snapshot_data_user_data;
            public IntPtr sd_snapshot_data_user_data;
            public IntPtr stop_user_data;
            public bool ar_isvisible;
            public string camera_ConfigFile;
            public IntPtr vetor_ConfigFile;
            public string styletable_TxtFile;
            public bool is_draw_name;
            public bool is_draw_line;
            public bool is_draw_point;
            public bool is_set_name_color;
            public bool is_set_line_color;
            public bool is_set_point_color;
            public string name_color;
            public string line_color;
            public string point_color;
        }
        /// <summary>
        /// Repeats the twelve fields of InitParameter from launch_coord_system_type to
        /// shooting_angle. Unlike InitParameter it carries no StructLayout attribute.
        /// </summary>
        public class GunTargetParameter
        {
            public CoordDisplayModel launch_coord_system_type;
            public CoordDisplayModel target_coord_system_type;
            public double launch_coord_lon;
            public double launch_coord_lat;
            public double launch_coord_hmsl;
            public double coord_model_target_coord_lon;
            public double coord_model_target_coord_lat;
            public double coord_model_target_coord_hmsl;
            public double target_coord_lon;
            public double target_coord_lat;
            public double target_coord_hmsl;
            public double shooting_angle;
        }

        unsafe private SYDAZO.Player* _NativePlayer;
        /// <summary>
        /// Holding the parameter object keeps it, and every delegate stored in it, reachable for as
        /// long as this Player is reachable.
        /// </summary>
        private InitParameter _Parameter;

        public unsafe Player(InitParameter param)
        {
            this._Parameter = param;
            // The whole InitParameter, callbacks included, is passed to the native constructor in
            // one call.
            this._NativePlayer = Nativemethods.new_Player(param);
        }

        unsafe private void ReleaseNative()
        {
            // Follows the same Dtor, delete_, then clear-to-null order as the other wrappers,
            // using Player_Dtor.
            SYDAZO.Player*  pointer = this._NativePlayer;
            if(pointer != null)
            {
                Nativemethods.Player_Dtor(pointer);
                Nativemethods.delete_(pointer);
                this._NativePlayer = null;
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            // Only Dispose(true) reaches ReleaseNative, so the native player is freed only through
            // an explicit Dispose.
            if(disposing)
            {
                this.ReleaseNative();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

         
        public delegate void StopCallback(IntPtr user_data);

        /// <summary>
        /// The description arrives as an IntPtr, and converting it to a string is left to the
        /// handler.
        /// </summary>
        public delegate void OpenCallback(
             ErrorCode erroc, 
             IntPtr desc, 
             IntPtr user_data);

        public delegate void ErrorHandler(
             ErrorCode erroc, 
             IntPtr desc, 
             IntPtr user_data);

        /// <summary>
        /// size is a ushort, so one additional-data block reported this way is at most 65535 bytes.
        /// </summary>
        public delegate void AdditionalDataCallback(
             IntPtr data, 
            ushort size, 
            int protocal_version, 
             IntPtr user_data);

        /// <summary>
        /// Delivers SEI bytes together with an RGB frame of width by height; sei_size as a ushort
        /// caps the SEI block at 65535 bytes.
        /// </summary>
        public delegate void HDSnapShotDataCallback(
             IntPtr sei_data, 
        ushort sei_size, 
        int protocal_version, 
             IntPtr rgb_data, 
        int width, 
        int height, 
             IntPtr user_data);

        /// <summary>
        /// Has the same signature as HDSnapShotDataCallback but is a separate delegate type, so the
        /// HD and SD fields cannot hold each other's delegates.
        /// </summary>
        public delegate void SDSnapShotDataCallback(
             IntPtr sei_data,
             ushort sei_size,
             int protocal_version,
            IntPtr rgb_data,
             int width,
             int height,
             IntPtr user_data);
    }

    public class Transcoder: IDisposable
    {
        /// <summary>
        /// Shared base for both transcode variants; its fields come first in the marshaled layout
        /// and the derived class's fields follow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameterTranscode
        {
            /// <summary>
            /// Both time-percent fields default to -1L rather than the zero that unassigned fields
            /// get.
            /// </summary>
            public long start_time_percent = -1L;
            public long end_time_percent = -1L;
            public int aspect_ratio_num = 1;
            public int aspect_ratio_den = 1;

            public bool have_major_stream;
            public bool have_sub_stream;
            public int device_index;
            public IntPtr window_handle;
            public string in_major_url;
            public string in_sub_url;
            public Language language;
            public OSDOperator osd_flag;
            public RtspTransport rtsp_transport_protocol;
            public ScrewSlantCorrectionType screw_slant_correction_flag;
            public bool is_copy_transfer;
            public string major_copy_transfer_url;
            public string sub_copy_transfer_url;
            public string ground_control_remote_addr;
            public ushort ground_control_remote_port;
            /// <summary>
            /// Declared as Int64, the same type as long, so it is eight bytes in the layout.
            /// </summary>
            public Int64 out_bitrate;
            public OpenCallback open_callback;
            public AdditionalDataCallback additional_data_callback;
            public DefoggingFlagCallback defogging_flag_callback;
            public PositionCallback position_callback;
            public FrameRateCallback frame_rate_callback;
            public ErrorHandler error_hander;
            public StopCallback stoped_callback;
            public IntPtr open_user_data;
            public IntPtr additional_data_user_data;
            public IntPtr defogging_flag_user_data;
            public IntPtr position_user_data;
            public IntPtr frame_rate_user_data;
            public IntPtr error_handler_user_data;
            public IntPtr stoped_callback_user_data;
        } 
        /// <summary>
        /// Adds an output url and overlay drawing settings after the base fields; the three color
        /// values are passed as strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameterTranscodeInternalIO: InitParameterTranscode
        {
            public String out_url;
            public bool ar_isvisible;
            public String camera_ConfigFile;
            public IntPtr vetor_ConfigFile;
            public String styletable_TxtFile;
            public bool is_draw_name;
            public bool is_draw_line;
            public bool is_draw_point;
            public bool is_set_name_color;
            public bool is_set_line_color;
            public bool is_set_point_color;
            public String name_color;
            public String line_color;
            public String point_color;
        }

        /// <summary>
        /// Replaces an output url with a format name and a callback that receives the transcoded
        /// bytes, plus that callback's user data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameterTranscodeCustomIO: InitParameterTranscode
        {
            public String out_format_name;
            public TranscodedDataCallback remux_data_callback;
            public IntPtr remux_data_user_data;
        }

        /// <summary>
        /// Separate root for copy mode that does not inherit the transcode fields; transfer targets
        /// are given as separate address and port pairs for the major and sub streams.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameterCopy
        {
            public String in_major_url;
            public String in_sub_url;
            public bool is_transfer;
            public String major_transfer_address;
            public ushort major_transfer_port;
            public String sub_transfer_address;
            public ushort sub_transfer_port;
            public OpenCallback open_callback;
            public AdditionalDataCallback additional_data_callback;
            public PositionCallback position_callback;
            public FrameRateCallback frame_rate_callback;
            public ErrorHandler error_hander;
            public StopCallback stoped_callback;
            public IntPtr open_user_data;
            public IntPtr additional_data_user_data;
            public IntPtr position_user_data;
            public IntPtr frame_rate_user_data;
            public IntPtr error_handler_user_data;
            public IntPtr stoped_callback_user_data;
        }
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameterCopyCustomIO : InitParameterCopy
        {
            public String out_format_name;
            public RemuxDataCallback remux_data_callback;
            public IntPtr remux_data_user_data;
        }
        [StructLayout(LayoutKind.Sequential)]
        public class InitParameterCopyInternalIO : InitParameterCopy
        {
            public String out_major_url;
            public String out_sub_url;
        }

        unsafe private SYDAZO.Transcoder* _NativeTranscoder;
        /// <summary>
        /// Typed as object because the four constructors take four unrelated parameter classes; it
        /// keeps whichever one was passed, and its delegates, reachable.
        /// </summary>
        private object _Parameter;

        /// <summary>
        /// Each of the four constructors stores the parameter and calls the new_Transcoder overload
        /// chosen by the argument's static type.
        /// </summary>
        public unsafe Transcoder(InitParameterTranscodeInternalIO param)
        {
            this._Parameter = param;
            this._NativeTranscoder = Nativemethods.new_Transcoder(param);
        }

        public unsafe Transcoder(InitParameterTranscodeCustomIO param)
        {
            this._Parameter = param;
            this._NativeTranscoder = Nativemethods.new_Transcoder(param);
        }

        public unsafe Transcoder(InitParameterCopyInternalIO param)
        {
            this._Parameter = param;
            this._NativeTranscoder = Nativemethods.new_Transcoder(param);
        }

        public unsafe Transcoder(InitParameterCopyCustomIO param)
        {
            this._Parameter = param;
            this._NativeTranscoder = Nativemethods.new_Transcoder(param);
        }

        unsafe private void ReleaseUnmanagedResources()
        {
             
                SYDAZO.Transcoder*  pointer = this._NativeTranscoder;
                if(pointer != null)
                {
                    // Same teardown order as the other wrappers: Transcoder_Dtor, delete_, then
                    // the field is cleared.
                    Nativemethods.Transcoder_Dtor(pointer);
                    Nativemethods.delete_(pointer);
                    this._NativeTranscoder = null;
                }
        }
        public unsafe long GetDuration()
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            // Returns 0 after disposal; GetPosition and GetCurrentFramerate below use the same
            // fallback.
            return  (ptr != null)  ?  Nativemethods.GetDuration_Transcoder(ptr)  :  0;
        }

        public unsafe long GetPosition()
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            return  (ptr != null)  ?  Nativemethods.GetPosition_Transcoder(ptr)  :  0;
        }

        public unsafe long GetCurrentFramerate()
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            return (ptr != null) ? Nativemethods.GetCurrentFramerate(ptr) : 0;
        }

        /// <summary>
        /// This and the other void controls below do nothing once the transcoder is disposed,
        /// instead of passing a null pointer.
        /// </summary>
        public unsafe void WindowResize(int width, int height)
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                Nativemethods.WindowResize(ptr, width, height);
            }
        }

        public unsafe void Pause(bool is_pause)
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                Nativemethods.Pause(ptr, is_pause);
            }
        }

        public unsafe void Refresh()
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                Nativemethods.Refresh(ptr);
            }
        }

        /// <summary>
        /// Maps the public Language enum onto SYDAZOLanguage. The mapping runs only while the
        /// pointer is set.
        /// </summary>
        public unsafe void LanguageSwitch(Language language)
        {
            
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            { 
                SYDAZOLanguage lang;
                switch(language)
                {
                   
                    case Language.Chinese:
                        lang = SYDAZOLanguage.Chinese;
                        break;
                    case Language.English:
                        lang = SYDAZOLanguage.English;
                        break;
                    case Language.Korean:
                        lang = SYDAZOLanguage.Korean;
                        break;
                    // Any value not listed, such as (Language)99, falls back to Chinese.
                    default:
                        lang = SYDAZOLanguage.Chinese;
                        break;
                }
                Nativemethods.LanguageSwitch(ptr, lang);
            } 
        }

        public unsafe void OsdSwitch(OSDOperator osd_flags)
        {

            // Unlike the other switch methods, the mapping here runs before the null check, so it
            // also runs on a disposed instance, where the result is discarded.
            JAVOSDOperator osdoperator;
            switch (osd_flags)
            {

                case OSDOperator.FollowSEI:
                    osdoperator = JAVOSDOperator.FollowSEI;
                    break;
                case OSDOperator.FullOn:
                    osdoperator = JAVOSDOperator.FullOn;
                    break;
                case OSDOperator.HalfOn:
                    osdoperator = JAVOSDOperator.HalfOn;
                    break;
                case OSDOperator.FullOff:
                    osdoperator = JAVOSDOperator.FullOff;
                    break;
                // Unlisted values fall back to HalfOn.
                default:
                    osdoperator = JAVOSDOperator.HalfOn;
                    break;
            }

            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                Nativemethods.OsdSwitch(ptr, osdoperator);
            }
        }

        public unsafe void ScrewSlantCorrectionSwitch(ScrewSlantCorrectionType screw_slant_correction_type)
        {
            
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                SYDAZOScrewSlantCorrectionType type;
                switch (screw_slant_correction_type)
                {

                    case ScrewSlantCorrectionType.FollowSEI:
                        type = SYDAZOScrewSlantCorrectionType.FollowSEI;
                        break;
                    case ScrewSlantCorrectionType.On:
                        type = SYDAZOScrewSlantCorrectionType.On;
                        break;
                    case ScrewSlantCorrectionType.Off:
                        type = SYDAZOScrewSlantCorrectionType.Off;
                        break;
                    // Unlisted values fall back to FollowSEI.
                    default:
                        type = SYDAZOScrewSlantCorrectionType.FollowSEI;
                        break;
                }

                Nativemethods.ScrewSlantCorrectionSwitch(ptr, type);
            }
        }

        /// <summary>
        /// The coordinates are uint, so negative positions cannot be passed; they are forwarded
        /// with no bounds check against the window size.
        /// </summary>
        public unsafe void TriggerTargetLock(uint center_x_in_window, uint center_y_in_window)
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                Nativemethods.TriggerTargetLock(ptr, center_x_in_window, center_y_in_window);
            }
        }

        public unsafe void TriggerViewAngleControl(ViewAngleControlType view_angle_control_type)
        {
            
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                SYDAZOViewAngleControlType type;
                switch (view_angle_control_type)
                {

                    case ViewAngleControlType.ViewAngleAdd :
                        type = SYDAZOViewAngleControlType.ViewAngleAdd;
                        break;
                    case ViewAngleControlType.ViewAngleSub:
                        type = SYDAZOViewAngleControlType.ViewAngleSub;
                        break;
                    case ViewAngleControlType.ViewAngleStop:
                        type = SYDAZOViewAngleControlType.ViewAngleStop;
                        break;
                    // Unlisted values fall back to ViewAngleAdd.
                    default:
                        type = SYDAZOViewAngleControlType.ViewAngleAdd;
                        break;
                }

                Nativemethods.TriggerViewAngleControl(ptr, type);
            }
        }

        /// <summary>
        /// The two percent values are forwarded as given, with no clamping to any range here.
        /// </summary>
        public unsafe void TriggerGimbalPoseControl(int gimbal_pose_percent_x, int gimbal_pose_percent_y)
        {
            SYDAZO.Transcoder* ptr = this._NativeTranscoder;
            if (ptr != null)
            {
                Nativemethods.TriggerGimbalPoseControl(ptr, gimbal_pose_percent_x, gimbal_pose_percent_y);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                this.ReleaseUnmanagedResources();
            }
        }



        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
 
        public delegate void EOFCallback(IntPtr user_data);

        public delegate void OpenCallback(
             ErrorCode erroc, 
             IntPtr errstr, 
             IntPtr user_data);

        public delegate void StopCallback(IntPtr user_data);

        /// <summary>
        /// Used by InitParameterTranscodeCustomIO; size is an int here, unlike the ushort sizes in
        /// AdditionalDataCallback.
        /// </summary>
        public delegate void TranscodedDataCallback(
             IntPtr data, 
        int size, 
             IntPtr user_data);

        /// <summary>
        /// Used by InitParameterCopyCustomIO; it adds a url pointer next to the data so the handler
        /// can tell which stream the bytes belong to.
        /// </summary>
        public delegate void RemuxDataCallback(
             IntPtr data, 
        int size, 
             IntPtr url, 
             IntPtr user_data);

        public delegate void ErrorHandler(
             ErrorCode erroc, 
             IntPtr desc, 
             IntPtr user_data);

        public delegate void AdditionalDataCallback(
             IntPtr data, 
            ushort size, 
            int protocal_version, 
             IntPtr user_data);

        /// <summary>
        /// The return value is marshaled as a single byte instead of the default four-byte Windows
        /// BOOL, so the native side must read a one-byte result.
        /// </summary>
        [return:  MarshalAs (UnmanagedType.U1)]
        public delegate bool DefoggingFlagCallback(  IntPtr user_data);

        /// <summary>
        /// The position is passed as a 64-bit long together with the user data from
        /// position_user_data.
        /// </summary>
        public delegate void PositionCallback(
        long pos_v, 
             IntPtr user_data);

        public delegate void FrameRateCallback(
        long frame_rate, 
             IntPtr user_data);
    }

     
}
