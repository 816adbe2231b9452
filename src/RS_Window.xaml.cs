/*
 * Connects over TCP to a logging device, decodes its Base64 packets of trip parameters and
 * real-time readings, shows them on gauges and text fields, and keeps them for saving as a binary
 * LRS file and a text depth log. OnRecievedData runs on a socket callback thread. It decodes each
 * packet into logData, picks a parser from the signature in bytes 0..3 and the command byte at
 * offset 4, stores the values in fields and, for data packets, appends a 20-byte record to
 * rs_Data. TimerIndicator_Tick runs every 500 ms on the UI thread and draws what the last packet
 * left, so both sides share these fields under lockRecData. RS_SocketConnect must succeed before
 * data flows. The timer is started only by a successful connect, and RS_SocketDisconnect stops it
 * and clears the dashboard.
 */
namespace IU_LogDataRS
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Windows.Threading;
    using System.Threading;

    using CircularGauge;
    using System.Runtime.InteropServices;

    using Microsoft.Win32;
    using System.ComponentModel;


using IU_LogDataRS.PanelsGraph;
using IU_LogDataRS.Properties;

    /// <summary>
    /// Логика взаимодействия для RS_Window.xaml
    /// </summary>
    public partial class RS_Window : Window
    {
        /// <summary>
        /// Loaded in the constructor and saved again by RS_ExitApp; it supplies the device address
        /// and port, the display units, the auto-save options and the per-day file counters.
        /// </summary>
        public UserSettingClass userSettings = new UserSettingClass();
        /// <summary>
        /// Trip parameters filled in by the params parsers and read by the display methods and by
        /// the LRS file header in SaveFileLRS.
        /// </summary>
        public RoundTripInfoClass RTripInfo = new RoundTripInfoClass();

        const string strVersion = "Версия 15.69.05";
        const string strTitle = "Станция удаленного мониторинга СПО ";

        /// <summary>
        /// Shown by OnConnectCallback when the socket is not connected after the connect attempt.
        /// </summary>
        const string strErrCnn = "Внимание!\nНевозможно соединение с сервером прибора Импульс-У.\n\n" + "Как исправить ошибку:\n" + "Найдите в списке доступных беспроводных сетей, сеть\n" + "прибора Импульс-У и подключите к ней сетевой адаптер.\n" + "После этого можно установить соединение программы\n" + "с серсером прибора Импульс-У комплекса Импульс-Универсал.\n";

        /// <summary>
        /// Started by OnConnectCallback and stopped by RS_SocketDisconnect; each tick runs
        /// TimerIndicator_Tick under lockRecData.
        /// </summary>
        private DispatcherTimer TimerIndicator = new DispatcherTimer();

        /// <summary>
        /// Builds the version text from strVersion and a build time taken from the assembly
        /// version, following the auto-increment convention: Build counts days since 1 Jan 2000 and
        /// Revision counts two-second steps since midnight.
        /// </summary>
        public String GetStringVersionApp()
        {
            Version appVer = Assembly.GetExecutingAssembly().GetName().Version;
            // For example, Build 100 and Revision 3600 give 1 Jan 2000 plus 100 days, which is 10
            // April 2000, plus 7200 seconds, which is 02:00.
            DateTime buildDate = new DateTime(2000, 1, 1).AddDays(appVer.Build).AddSeconds(appVer.Revision * 2);
            return (String.Format("{0}     {1} {2}", strVersion, buildDate.ToShortDateString(), buildDate.ToShortTimeString()));
        }

        /// <summary>
        /// Refers to whichever of the three tension gauges is visible; RS_SetScaleTension switches
        /// it and rebinds UpdaterTen to it.
        /// </summary>
        CircularGaugeControl cgTen = null;
        /// <summary>
        /// Each updater is the DataContext of its gauge, and setting NewValue moves that gauge's
        /// needle.
        /// </summary>
        UpdaterGauge UpdaterTen;
        UpdaterGauge UpdaterSpeed;
        UpdaterGauge UpdaterDepth;

        /// <summary>
        /// Created by RS_SocketConnect and closed and set to null by RS_SocketDisconnect;
        /// RS_SendCommand writes to it.
        /// </summary>
        Socket rs_Socket = null;
        
        /// <summary>
        /// Receives the Base64 text of one receive call. It is static, so every window instance
        /// shares it, and OnRecievedData decodes it before the next receive is armed.
        /// </summary>
        static byte[] rs_EncBuff = new byte[65535];
        Base64Coder B64 = new Base64Coder();

        /// <summary>
        /// Holds the brush last given to the link indicator; TimerIndicator_Tick compares against
        /// it to alternate two shades on successive ticks.
        /// </summary>
        Brush bkColor_WiFi = null;
        Brush bkColor_SAD = null;

        /// <summary>
        /// The saved... fields hold the last value drawn. The -100 starting values act as
        /// sentinels, so the first packet after a clear redraws the tension and jerk fields.
        /// </summary>
        int savedTen = -100;
        short savedrec_DTen16 = -100;
        /// <summary>
        /// Watchdog count of timer ticks since the last decoded packet; OnRecievedData resets it to
        /// 0, and each tick adds 1.
        /// </summary>
        int wtdRecData = 0;

        /// <summary>
        /// Byte count of the current receive; the finally block of OnRecievedData reads it to
        /// decide whether to re-arm the receive.
        /// </summary>
        int nBytesRec = 0;

        /// <summary>
        /// Holds the decoded packet that the parsers read at fixed offsets; the Base64 length cap
        /// in OnRecievedData keeps each packet within these 4096 bytes.
        /// </summary>
        static byte[] logData = new byte[4096];
        // Held while a packet is decoded and parsed, and while TimerIndicator_Tick or a depth
        // record save reads what it left, so neither side sees the other half done.
        readonly object lockRecData = new object();

        /// <summary>
        /// Decoded length of the last packet and a running count of received packets; rec_count
        /// appears in the status bar.
        /// </summary>
        int rec_lenght = 0;
        int rec_count = 0;

        /// <summary>
        /// First four bytes of the last decoded packet; both the receive dispatch and the timer
        /// dispatch switch on it.
        /// </summary>
        uint signature_IU;

        /// <summary>
        /// Tick count of 1 Jan 1970 UTC, set in the constructor; trip start seconds are added to it
        /// to build dt_RTrip.
        /// </summary>
        long ticks1970 = 0;
        /// <summary>
        /// Cleared by a setup packet and set by a trip-start packet; while it is false, the data
        /// display methods draw a stored trip start once and then set it.
        /// </summary>
        bool IsBeginRTrip = false;

        /// <summary>
        /// Command byte at offset 4 of the last packet, compared with the ET_WIFI_ codes.
        /// </summary>
        int rec_TypeCmd = 0;

        /// <summary>
        /// Trip start in seconds since 1970, read from params packets at a per-version offset.
        /// </summary>
        int ms_time_t = 0;
        DateTime dt_RTrip;

        ushort update_params = 0;
        ushort update_data = 0;
        ushort update_RAM = 0;

        /// <summary>
        /// Scale index from byte 6 of a params packet; savedIndexScaleTen keeps the last applied
        /// one, so the gauge switches only when the index changes.
        /// </summary>
        private short IndexScaleTension = 0;
        private short savedIndexScaleTen = 0;

        /// <summary>
        /// Set by a trip-start packet and cleared by a setup packet; while it is false, each data
        /// packet sends a trip-start request before it is parsed.
        /// </summary>
        bool IsParamsOK = false;
        int rec_ms_time = 0;

        //--------------------------------------------

        static Random RandomSeismic = new Random(300);

        /// <summary>
        /// Seismic value after rounding to the chosen display step in DisplayLogData_V3x.
        /// </summary>
        ushort opt_seismic_value = 2000;

        public ushort RS_Seismic16 { get; set; }
        //--------------------------------------------
        // PRESSURE
        StringBuilder sbPressVal = new StringBuilder();

        public float RS_PressureF32 { get; set; }
        //--------------------------------------------
        // DEPTH
        public float RS_DepthF32 { get; set; }
        /// <summary>
        /// -1 forces the first depth to be drawn after a clear.
        /// </summary>
        private float savedDepthF32 = -1;
        //--------------------------------------------

        ushort rec_speedU16   = 0;
        /// <summary>
        /// Sentinel so that the first speed after a clear is drawn, unless it equals 32767.
        /// </summary>
        ushort savedrec_speedU16   = 32767;

        int  rec_tension32    = 0;
        int  rec_pressure32   = 0;
        /// <summary>
        /// Last pressure drawn, in display units; EnablePanelOptSensor and the unit menu handlers
        /// set it to -1 so the next value is redrawn with its new label.
        /// </summary>
        float savedrec_pressure32;

        short  rec_DTen16     = 0;

        /// <summary>
        /// Non-zero when the last data packet carried a mark; OnRecievedData then counts it and
        /// raises savedrec_mmark for the next tick.
        /// </summary>
        byte rec_mmark = 0;
        byte savedrec_mmark = 0;

        /// <summary>
        /// Optional sensor type carried by each V3x data packet at byte 25; V5x and V52 take it
        /// from their params packets instead.
        /// </summary>
        TypeOptionalSensors optTypeV3x = TypeOptionalSensors.SENSOR_NONE;

        /// <summary>
        /// Reset to SENSOR_NONE by each V3x params packet; DisplayLogData_V3x compares it with
        /// optTypeV3x to show or hide the sensor panel.
        /// </summary>
        TypeOptionalSensors savedOptType = TypeOptionalSensors.SENSOR_NONE;

        ushort savedSeismic16;

        /// <summary>
        /// True after a data packet and false after a params packet; alarm panels are updated only
        /// while it is true.
        /// </summary>
        bool IsEnableRA = false;

        int rec_alarmTen = 0;
        int rec_alarmDepth = 0;

        /// <summary>
        /// The ..._Save fields keep the last alarm, depth-alarm and movement values drawn, so dial
        /// texts change only when the device sends a new value.
        /// </summary>
        int rec_alarmDepth_Save = 0;

        byte rec_move_CCL = 0;
        byte rec_move_CCLSave = 0;

        int rec_state_RA = 0;
        private int rec_alarmTen_Save = -1;
        /// <summary>
        /// Last alarm state drawn; TimerIndicator_Tick repaints the four alarm panels only when
        /// rec_state_RA differs from it.
        /// </summary>
        private int RA_Save = 119;

        /// <summary>
        /// Static flag set by MenuItem_EmulatorSeismic_Click from the menu check state.
        /// </summary>
        static int EnableEmulator { get; set; }

        // Слой тренд - график сейсмочувствительности
        private PanelSeismicGraph seismicWnd;
        // Слой тренд - график датчика давления
        private PanelPressureGraph pressureWnd;

        /// <summary>
        /// Scratch buffer for one 20-byte LRS record. Each data parser fills it, and
        /// AppendRecordLRS copies it into rs_Data.
        /// </summary>
        byte[] rec_rsData = new byte[LOGDATA_RECORD_SIZE5x];

        /// <summary>
        /// Command codes carried at offset 4 of a packet: setup parameters, trip-start parameters
        /// and real-time data. RS_SendCommand maps the same codes to text requests.
        /// </summary>
        public const int ET_WIFI_PAR11 = 0x10;
        public const int ET_WIFI_PAR22 = 0x20;
        public const int ET_WIFI_DAT44 = 0x40;
        /// <summary>
        /// 48 equals 0x10 + 0x20, the two params codes together.
        /// </summary>
        public const int ET_WIFI_PARAMS = 48;

        /// <summary>
        /// Bit flags in rec_state_RA; TimerIndicator_Tick tests the first four to light or hide the
        /// alarm panels.
        /// </summary>
        public const int RA_TEN = 0x01;
        public const int RA_DTEN = 0x02;
        public const int RA_DEPTH = 0x04;
        public const int RA_SLIP = 0x08;
        public const int RA_ENP = 0x10;
        public const int RA_ENT = 0x20;

        public const UInt32 SIGNATURE_A5   = 0xA5A5A5A5;   // Сигнатура приборов IU3.x

        public const UInt32 SIGNATURE_V3x  = 0x52425549;   // Сигнатура приборов IU3.x

        public const UInt32 SIGNATURE_V5x  = 0x78355549;   // Сигнатура приборов IU5.x

        public const UInt32 SIGNATURE_V52  = 0x52525252;   // Сигнатура приборов IU5.x

        public const UInt32 SIGNATURE_RS60 = 0x30365352;   // Сигнатура файла данных SDLG версии 6.0

        /// <summary>
        /// An LRS file is a 96-byte header followed by 20-byte records; rec_index starts just past
        /// the header.
        /// </summary>
        public const int LOGDATA_HEADER_SIZE5x = 96;
        public const int LOGDATA_RECORD_SIZE5x = 20;

        public const int MAX_LOGDATA_SIZE1 = 0x1000000;     //16777216;  $TAG>16-Mb
        public const int MAX_LOGDATA_SIZE2 = 0x2000000;     //33554432;  $TAG>32-Mb
        public const int MAX_LOGDATA_SIZE3 = 0x3000000;     //50331648;  $TAG>48-Mb

        /// <summary>
        /// Write position in rs_Data for the next record. It is static, like rs_Data, and
        /// RS_InitDataLRS resets it to 96.
        /// </summary>
        static int rec_index = LOGDATA_HEADER_SIZE5x;


        public const float kPa2atm = 0.009869233f;  // 1 кПа = 1/101.325 атм
        public const float kPa2at  = 0.010197162f;  // 1 кПа = 1/98.0664063 ат

        /// <summary>
        /// Record buffer with room for (33554432 - 96) / 20 = 1677716 whole records after the
        /// header; AppendRecordLRS drops any record past that.
        /// </summary>
        static byte[] rs_Data = new byte[MAX_LOGDATA_SIZE2];
        /// <summary>
        /// Header built by SaveFileLRS and copied over the first 96 bytes of rs_Data before
        /// writing; bytes it does not set stay as RS_InitDataLRS cleared them.
        /// </summary>
        byte[] rs_Header = new byte[LOGDATA_HEADER_SIZE5x];

        StringBuilder sbMsg = new StringBuilder();
        StringBuilder sbText = new StringBuilder();


        // Файловые операции и запись логов
        //
        StringBuilder sbFilename_LRS = new StringBuilder();
        StringBuilder sbFilename_Txt = new StringBuilder();

        DateTime dt_x1 = DateTime.Now;

        /// <summary>
        /// Set by each data parser and cleared by RS_InitDataLRS; saving from the menu refuses
        /// while it is false.
        /// </summary>
        private bool IsEnableSaveFileLRS = false;

        /// <summary>
        /// While true, OnRecievedData appends at most one depth line per wall-clock second to
        /// sbSAD_Depth, and the SAD indicator blinks.
        /// </summary>
        private bool IsEnableSAD = false;

        /// <summary>
        /// sbSAD_DT holds the record start line; sbSAD_Depth holds the timed depth lines, with an
        /// initial capacity of 16 MB characters.
        /// </summary>
        StringBuilder sbSAD_DT = new StringBuilder();
        StringBuilder sbSAD_Depth = new StringBuilder(MAX_LOGDATA_SIZE1);

        /// <summary>
        /// Second of the last depth line written, so packets within the same second add no further
        /// lines.
        /// </summary>
        private int  txtSec_Saved = 0;
        private DateTime txtDT;

        /// <summary>
        /// Set to 119 by OnRecievedData on the socket thread when the state or connection is
        /// missing; the next tick reports E04 or E05 and clears the flag.
        /// </summary>
        int cnnErr_01 = 0;
        int cnnErr_02 = 0;

        // Tracking new errors...
        int E06_Error = 0;
        /// <summary>
        /// E07_Sign is 0 when the last signature was recognised and 0x77 when it was not; only
        /// recognised packets update marks, alarms and the error text.
        /// </summary>
        int E07_Sign  = 0;
        /// <summary>
        /// Number of data packets that carried a mark since start; shown in status_Msg.
        /// </summary>
        int MMarkCount = 0;

        public RS_Window()
        {
            // Settings are loaded before RS_InitPanels, which reads DisplaySensPressure.
            // RS_InitDashboard must run before RS_ClearDashboard, which writes to the updaters
            // that RS_InitDashboard creates.
            InitializeComponent();

            this.Title = strTitle + " (" + strVersion + ")";
            
            userSettings.LoadUserSettings();

            // Kept as ticks so the display methods can add trip seconds times TicksPerSecond
            // directly.
            DateTime date0 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            this.ticks1970 = date0.Ticks;
            
            RTripInfo.Initialize();
            
            RS_InitDashboard();
            RS_ClearDashboard();
            RS_InitPanels();

            // Folders are created before any save can run; RS_InitDataLRS then empties the record
            // buffer and sets the write position past the header.
            RS_CheckFolders();
            RS_InitDataLRS();

            IsEnableSaveFileLRS = false;
            IsEnableSAD = false;

            txtAlarmMaxTen.Text = " --- ";

            txtAlarmMinDepth.Text = " --- ";
            txtAlarmMaxDepth.Text = " --- ";

            // 500 ms per tick. For example, 6 ticks without data are 3 s (yellow warning) and 36
            // ticks are 18 s (red alarm) in TimerIndicator_Tick.
            TimerIndicator.Interval = new System.TimeSpan(0,0,0,0,500);
            // The timer is only wired here; it starts once a connection succeeds. The lock keeps a
            // tick from drawing a half-parsed packet.
            TimerIndicator.Tick += (sender, e) => { lock (lockRecData) { TimerIndicator_Tick(sender, e); } };
        }

        /// <summary>
        /// Marshals a structure into a new byte array of its unmanaged size by pinning the array
        /// and copying the structure into it; the handle is released before the array is returned.
        /// </summary>
        public static byte[] RawSerialize(object anything)
        {
            int rawSize = Marshal.SizeOf(anything);
            byte[] rawData = new byte[rawSize];
            GCHandle objHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            IntPtr buffer = objHandle.AddrOfPinnedObject();
            Marshal.StructureToPtr(anything, buffer, false);
            objHandle.Free();
            return (rawData);
        }
        
        private void RS_InitDashboard()
        {
            // Starts with the largest tension scale; RS_SetScaleTension replaces cgTen and
            // UpdaterTen when a params packet brings another index.
            cgTen = cgTen10;
            UpdaterTen = new UpdaterGauge(0);
            cgTen.DataContext = UpdaterTen;

            UpdaterSpeed = new UpdaterGauge(0);
            cgSpeed.DataContext = UpdaterSpeed;
            UpdaterDepth = new UpdaterGauge(0);
            cgDepth.DataContext = UpdaterDepth;
        }

        /// <summary>
        /// Sets the initial panel state and checks the one pressure-unit menu item that matches the
        /// saved setting.
        /// </summary>
        private void RS_InitPanels()
        {
            tbar_panel_SAD.Visibility = Visibility.Collapsed;

            txtMMark.Text = string.Empty;
            txtMMark.Background = Brushes.LightBlue;

            txtOptName.Visibility = Visibility.Hidden;
            txtOptValue.Visibility = Visibility.Hidden;
            
            status_Msg.Text = string.Empty;
            
            Button_ShowGraphSensor.IsEnabled = false;
            
            mi_ViewPresskPa.IsChecked = false;       
            mi_ViewPressMPa.IsChecked = false;
            mi_ViewPressATM.IsChecked = false;
            mi_ViewPressAT.IsChecked = false;

            if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_MPA)
            {
                mi_ViewPressMPa.IsChecked = true;
            }
            else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_AT)
            {
                mi_ViewPressAT.IsChecked = true;
            }
            else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_ATM)
            {
                mi_ViewPressATM.IsChecked = true;
            }
            else
            {
                // Any value other than MPa, at or atm falls back to kPa and is written back to the
                // settings, so ConvertPressure then leaves values unchanged.
                userSettings.DisplaySensPressure = DisplayValuePressure.DISPLAY_kPA;
                mi_ViewPresskPa.IsChecked = true;
            }
        }

        /// <summary>
        /// Shows the optional sensor name and value fields and enables the graph button for the
        /// sensor type in RTripInfo.TypeOptSensor.
        /// </summary>
        void EnablePanelOptSensor()
        {
            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                String strPressName= null;

                if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_MPA)
                {
                    strPressName = "Скважинное\nдавление, МПа";
                }
                else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_AT)
                {
                    strPressName = "Скважинное\nдавление, ат";
                }
                else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_ATM)
                {
                    strPressName = "Скважинное\nдавление, атм";
                }

                txtOptName.Text = strPressName;
                
                // The pressure sentinel makes the next value redraw both the label and the number.
                savedrec_pressure32 = -1;
            }
            else if(RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                txtOptName.Text = "Уровень сигнала\nсейсмоприемника";
                // Same for the seismic value: the next reading is drawn unless it equals 8191.
                savedSeismic16 = 8191;
            }

            txtOptName.Visibility = Visibility.Visible;
            txtOptValue.Visibility = Visibility.Visible;

            Button_ShowGraphSensor.IsEnabled = true;
        }

        /// <summary>
        /// Picks the tension gauge by scale index: above 70 the 10 scale, 21 to 70 the 5 scale, and
        /// 20 or less the 2 scale. For example, index 50 shows cgTen5 and collapses the other two.
        /// </summary>
        private void RS_SetScaleTension(int Index_scale)
        {
            if (Index_scale > 70)
            {
                cgTen2.Visibility = Visibility.Collapsed;
                cgTen5.Visibility = Visibility.Collapsed;
                cgTen = cgTen10;
            }
            else if (Index_scale > 20)
            {
                cgTen2.Visibility = Visibility.Collapsed;
                cgTen10.Visibility = Visibility.Collapsed;
                cgTen = cgTen5;
            }
            else
            {
                cgTen5.Visibility = Visibility.Collapsed;
                cgTen10.Visibility = Visibility.Collapsed;
                cgTen = cgTen2;
            }

            cgTen.Visibility = Visibility.Visible;

            // A fresh updater is bound to the newly shown gauge. It starts at 0, and the saved
            // tension is reset so that the next data packet sets it, even with the same tension.
            UpdaterTen = new UpdaterGauge(0);
            cgTen.DataContext = UpdaterTen;
            savedTen = -100;
        }

        /// <summary>
        /// Zeroes every displayed reading and resets the saved... sentinels, so the next data
        /// packet redraws each field even when its value is unchanged.
        /// </summary>
        private void RS_ClearDashboard()
        {
            RS_DepthF32 = 0;
            savedDepthF32 = -1;
            UpdaterDepth.NewValue = RS_DepthF32;
            txtDepthValue.Text = "0,00";

            rec_speedU16 = 0; savedrec_speedU16 = 32767;
            UpdaterSpeed.NewValue = rec_speedU16;
            txtSpeedValue.Text = "0";

            rec_tension32 = 0;
            savedTen = -100;

            UpdaterTen.NewValue = rec_tension32;
            txtTenValue.Text = "0";

            savedrec_DTen16 = -100;
            DTenValue.Content = "0";

            RS_ClearRA();
            RS_ClearParams();

            txtOptValue.Text = "0.0";
        }

        /// <summary>
        /// Returns the four alarm panels to their idle look.
        /// </summary>
        private void RS_ClearRA()
        {
            txtAlarmTen.Background = Brushes.LightGray;
            txtAlarmDTen.Visibility = Visibility.Hidden; 

            txtAlarmDepth.Background = Brushes.LightGray;
            txtAlarmSlip.Visibility = Visibility.Hidden; 
        }

        private void RS_ClearParams()
        {
            txtBeginRTrip.Text = string.Empty;
            txtNumWell.Text = string.Empty;
            txtNumTeam.Text = string.Empty;
        }

        /// <summary>
        /// Called from Window_Closing. Disconnects first, saves the collected records if there are
        /// any and auto-save is on, then stores the settings, including the file counters that
        /// SaveFileLRS advanced.
        /// </summary>
        private void RS_ExitApp()
        {
            RS_SocketDisconnect();

            if (IsEnableSaveFileLRS &&  userSettings.check_AutoSaveLRS)
            {
                SaveFileLRS();
            }
            
            userSettings.SaveUserSettings();      
        }

        /// <summary>
        /// Shuts the socket down only while connected, then closes it, stops the timer and clears
        /// the dashboard, so no stale readings stay on screen.
        /// </summary>
        private void RS_SocketDisconnect()
        {
            if( (rs_Socket != null) && rs_Socket.Connected)
            {
                rs_Socket.Shutdown(SocketShutdown.Both);
                Thread.Sleep(10);
            }

            // A socket whose connect failed or whose link dropped is closed as well.
            if (rs_Socket != null)
            {
                rs_Socket.Close();
                rs_Socket = null;
            }

            TimerIndicator.Stop();
            RS_ClearDashboard();

            status_Cnn.Text = "Соединение с прибором Импульс-У закрыто.";
            txtIndicator_WiFi.Background = Brushes.Blue;
        }

        /// <summary>
        /// Starts a non-blocking connect to the address and port in the settings; the outcome
        /// arrives in OnConnectCallback on another thread.
        /// </summary>
        private void RS_SocketConnect()
        {
            // A second connect while already connected only shows a message.
            if ( (rs_Socket != null) && rs_Socket.Connected)
            {
                MessageBox.Show("Соединение уже установлено.", "И Н Ф о Р М А Ц И Я", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A socket left by a failed connect or a dropped link is closed before a new one takes
            // its place.
            if (rs_Socket != null)
            {
                rs_Socket.Close();
            }

            status_Cnn.Text = ("Попытка соединения с прибором Импульс-У ...");

            try
            {
                rs_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // An IP or port from the options that doesn't parse is reported like a socket
                // error.
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(userSettings.WiFi_IP), userSettings.WiFi_Port);

                rs_Socket.Blocking = false;

                // The socket itself is the state object, so the callback ends the connect on the
                // same instance.
                AsyncCallback ConnectCallback = new AsyncCallback(OnConnectCallback);

                rs_Socket.BeginConnect(remoteEP, ConnectCallback, rs_Socket);
            }
            catch (Exception se)
            {
                // A failed setup leaves rs_Socket null, so RS_SendCommand and RS_SocketDisconnect
                // skip it.
                rs_Socket.Dispose();
                rs_Socket = null;

                this.Dispatcher.Invoke(DispatcherPriority.Background,
                     new DispatcherOperationCallback(
                    delegate
                    {
                        status_Err.Text = "E01: " + se.Message;
                        return null;
                    }),
               null);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It ends the connect, starts the receive loop and the timer
        /// on success, and posts status text and the indicator colour to the UI thread through the
        /// Dispatcher.
        /// </summary>
        public void OnConnectCallback(IAsyncResult async_res)
        {
            Socket connection = null;
            Brush bkBrushColor = Brushes.LightGreen;

            try
            {
                connection = (Socket)async_res.AsyncState;
                // A failed connect throws here with its reason.
                connection.EndConnect(async_res);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background,
                     new DispatcherOperationCallback(
                    delegate
                    {
                        status_Err.Text = "E02: " + ex.Message;
                        return null;
                    }), null);
                // Red is used for the indicator after a failed connect; otherwise it turns light
                // green.
                bkBrushColor = Brushes.Red;
            }

            if (connection.Connected)
            {
                // The first receive is armed here; each later one is armed by OnRecievedData after
                // decoding.
                SetupRecieveCallback(connection);

                if (!TimerIndicator.IsEnabled)
                {
                    TimerIndicator.Start();
                }

                sbText.Clear();
                sbText.Append("Соединение с сервером прибора Импульс-У установлено");
            }
            else
            {
                // The error text explains how to join the device's wireless network before
                // retrying.
                MessageBox.Show(strErrCnn, "О Ш И Б К А", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            this.Dispatcher.Invoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(
                delegate
                {
                    status_Cnn.Text = sbText.ToString();
                    txtIndicator_WiFi.Background = bkBrushColor;
                    return null;
                }),
              null);
        }

        //---------------------- Parsing SOCK44 Packages  ---------------------------------------
        void ParserLogParams_V3x()
        {
            // Reads a V3x params packet at fixed offsets: scale index at 6, update counters at 8
            // and 10, trip start at 12, then device, well and team numbers at 16, 20 and 24. A
            // setup packet (PAR11) clears the trip flags; a trip-start packet (PAR22) sets them
            // and resets rec_alarmTen_Save so the next tension alarm is redrawn.
            IndexScaleTension  = logData[6];
            update_params      = BitConverter.ToUInt16(logData,  8);
            update_data        = BitConverter.ToUInt16(logData, 10);
            ms_time_t          = BitConverter.ToInt32 (logData, 12);

            RTripInfo.IU_Version = "Версия 3.х";

            RTripInfo.numDevice = BitConverter.ToUInt32(logData, 16);
            RTripInfo.numWell = BitConverter.ToUInt32(logData, 20);
            RTripInfo.numTeam = BitConverter.ToUInt32(logData, 24);

            // V3x params carry no sensor type, so the saved type is reset and the next V3x data
            // packet decides whether the sensor panel is shown.
            savedOptType = TypeOptionalSensors.SENSOR_NONE;

            if (rec_TypeCmd == ET_WIFI_PAR11) 
            {
                IsBeginRTrip = false;
                IsParamsOK = false;
            }
            else if (rec_TypeCmd == ET_WIFI_PAR22)
            {
                rec_alarmTen_Save = -1;
                IsBeginRTrip = true;
                IsParamsOK = true;
            }
        }

        void ParserLogData_V3x()
        {
            // Reads a V3x data packet: time at 8, depth float at 12, speed at 16, tension at 20,
            // mark at 24, sensor type at 25, seismic at 26, pressure at 28, alarms at 32 and 36,
            // alarm state at 40, movement at 41 and jerk at 42.
            rec_ms_time   = BitConverter.ToInt32(logData, 8);

            RS_DepthF32      = BitConverter.ToSingle(logData, 12);
            rec_speedU16  = BitConverter.ToUInt16(logData, 16);
            rec_tension32 = BitConverter.ToInt32(logData, 20);

            rec_mmark      = logData[24];
            optTypeV3x     = (TypeOptionalSensors)logData[25];
            RS_Seismic16   = BitConverter.ToUInt16(logData, 26);
            rec_pressure32 = BitConverter.ToInt32 (logData, 28);

            rec_alarmTen   = BitConverter.ToInt32(logData, 32);
            rec_alarmDepth = BitConverter.ToInt32(logData, 36);
            rec_state_RA   = logData[40];
            rec_move_CCL   = logData[41];
            rec_DTen16     = BitConverter.ToInt16(logData, 42);

            RTripInfo.alarmMaxTen   = rec_alarmTen;
            RTripInfo.alarmMaxDepth = rec_alarmDepth;

            // V3x sends pressure as a whole number; it becomes a float here, and OnRecievedData
            // may then scale it to the display unit.
            RS_PressureF32 = Convert.ToSingle(rec_pressure32);

            // Maps the packet into the 20-byte record: time at 0, depth at 4, tension at 8, speed
            // at 12, alarm state at 14, movement at 15 and the sensor value from 16. The record
            // keeps the raw device value, because ConvertPressure runs only after this copy.
            Array.Copy(logData,  8, rec_rsData,  0, sizeof(UInt32));
            Array.Copy(logData, 12, rec_rsData,  4, sizeof(UInt32));
            Array.Copy(logData, 20, rec_rsData,  8, sizeof(UInt32));
            Array.Copy(logData, 16, rec_rsData, 12, sizeof(UInt16));
            rec_rsData[14] = logData[40];
            rec_rsData[15] = logData[41];

            // A seismic reading fills 2 bytes and a pressure reading fills 4 bytes of the record's
            // sensor slot.
            if (optTypeV3x == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                Array.Copy(logData, 26, rec_rsData, 16, sizeof(UInt16));
            }
            else if (optTypeV3x == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                Array.Copy(logData, 28, rec_rsData, 16, sizeof(UInt32));
            }

            AppendRecordLRS();

            // Each data packet makes the collected records savable.
            IsEnableSaveFileLRS = true;
        }

        /// <summary>
        /// Reads a V52 params packet: scale index, counters and trip start as in V3x, then well at
        /// 16, team at 32, device at 48, configuration at 52 and sensor type at 58. Only the low
        /// byte of the configuration is kept; for example, 0x1234 becomes 0x34.
        /// </summary>
        void ParserLogParams_V52()
        {
            IndexScaleTension  = logData[6];
            update_params      = BitConverter.ToUInt16(logData,  8);
            update_data        = BitConverter.ToUInt16(logData, 10);
            ms_time_t          = BitConverter.ToInt32 (logData, 12);

            RTripInfo.numWell = BitConverter.ToUInt32(logData, 16);
            RTripInfo.numTeam = BitConverter.ToUInt32(logData, 32);

            RTripInfo.numDevice = BitConverter.ToUInt32(logData, (16 + 32));
            UInt32 cfg = BitConverter.ToUInt32(logData, (16 + 32 + 4));
            RTripInfo.configDevice = cfg & 0x00ff;

            RTripInfo.TypeOptSensor = (TypeOptionalSensors)BitConverter.ToUInt16(logData,  52 + 6);

            RTripInfo.IU_Version = "Версия 5.2";

            if (rec_TypeCmd == ET_WIFI_PAR11) 
            {
                IsBeginRTrip = false;
                IsParamsOK = false;
            }
            else if (rec_TypeCmd == ET_WIFI_PAR22)
            {
                rec_alarmTen_Save = -1;
                IsBeginRTrip = true;
                IsParamsOK = true;
            }
        }

        void ParserLogData_V52()
        {
            // Reads a V52 data packet: depth at 12, speed at 16, 16-bit tension at 18, mark at 20,
            // alarms at 24 and 28, alarm state and movement at 32 and 33, jerk at 34.
            Int16 x16 = 0;

            RS_DepthF32      = BitConverter.ToSingle(logData, 12);
            rec_speedU16  = BitConverter.ToUInt16(logData, 16);
            x16 = BitConverter.ToInt16(logData, 18);
            rec_mmark         = logData[20];

            rec_alarmTen = BitConverter.ToInt32(logData, 24);
            rec_alarmDepth = BitConverter.ToInt32(logData, 28);
            rec_state_RA = logData[32];
            rec_move_CCL = logData[33];
            rec_DTen16 = BitConverter.ToInt16(logData, 34);

            // The 16-bit tension is widened to int, so a signed value such as -5 stays -5 on the
            // gauge and in the record.
            rec_tension32 = x16;

            RTripInfo.alarmMaxTen = rec_alarmTen;
            RTripInfo.alarmMaxDepth = rec_alarmDepth;

            //------------------------------------
            // The optional sensor value follows the jerk, at 36, since 32..35 hold the alarm
            // state, the CCL byte and the jerk.
            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                // V52 pressure is a 32-bit integer converted to float, unlike V5x, which sends a
                // float.
                RS_PressureF32 = BitConverter.ToInt32(logData, 36);
            }
            else if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                RS_Seismic16 = BitConverter.ToUInt16(logData, 36);
            }
            //------------------------------------

            // The V52 fields are mapped into the shared 20-byte record layout as in the V3x
            // parser, with the time at 8 and the 16-bit tension widened to 32 bits.
            Array.Copy(logData, 8, rec_rsData, 0, sizeof(UInt32));
            Array.Copy(logData, 12, rec_rsData, 4, sizeof(UInt32));
            Array.Copy(BitConverter.GetBytes(rec_tension32), 0, rec_rsData, 8, sizeof(UInt32));
            Array.Copy(logData, 16, rec_rsData, 12, sizeof(UInt16));
            rec_rsData[14] = logData[32];
            rec_rsData[15] = logData[33];
            Array.Copy(logData, 36, rec_rsData, 16, sizeof(UInt32)); 

            AppendRecordLRS();

            IsEnableSaveFileLRS = true;
        }

        void ParserLogParams_V5x()
        {
            // Reads a V5x params packet: scale index at 6, three update counters at 8, 10 and 12,
            // sensor type at 14, well at 16, team at 32, trip start at 48, device at 52,
            // configuration at 56, and the tension and depth alarm limits at 64, 68 and 72.
            IndexScaleTension  = logData[6];
            update_params      = BitConverter.ToUInt16(logData,  8);
            update_data        = BitConverter.ToUInt16(logData, 10);
            update_RAM         = BitConverter.ToUInt16(logData, 12);

            RTripInfo.TypeOptSensor = (TypeOptionalSensors)BitConverter.ToUInt16(logData,  14);

            RTripInfo.numWell = BitConverter.ToUInt32(logData, 16);
            RTripInfo.numTeam = BitConverter.ToUInt32(logData, 32);    
            ms_time_t = BitConverter.ToInt32(logData, 48);

            RTripInfo.numDevice = BitConverter.ToUInt32(logData, 52);    
            UInt32 cfg = BitConverter.ToUInt32(logData, 56);
            RTripInfo.configDevice = cfg & 0x00ff;

            RTripInfo.alarmMaxTen = BitConverter.ToInt32 (logData, 64);
            RTripInfo.alarmMinDepth = BitConverter.ToInt32 (logData, 68);
            RTripInfo.alarmMaxDepth = BitConverter.ToInt32 (logData, 72);

            RTripInfo.IU_Version = "Версия 5.x";

            if (rec_TypeCmd == ET_WIFI_PAR11)           // Настройка
            {
                IsBeginRTrip = false;
                IsParamsOK = false;
            }
            else if (rec_TypeCmd == ET_WIFI_PAR22)      // Начало рейса
            {
                rec_alarmTen_Save = -1;
                IsBeginRTrip = true;
                IsParamsOK = true;
            }
        }

        void ParserLogData_V5x()
        {
            // Reads a V5x data packet: jerk at 6, alarms at 8 and 12, time at 16, depth float at
            // 20, tension at 24, speed at 28, alarm state at 30, mark at 31, sensor value at 32
            // and movement at 36.
            rec_DTen16 = BitConverter.ToInt16(logData, 6);
            rec_alarmTen = BitConverter.ToInt32(logData, 8);
            rec_alarmDepth = BitConverter.ToInt32(logData, 12);
            rec_ms_time   = BitConverter.ToInt32(logData, 16);

            RS_DepthF32      = BitConverter.ToSingle(logData, 20);

            rec_tension32 = BitConverter.ToInt32(logData, 24);
            rec_speedU16 = BitConverter.ToUInt16(logData, 28);
            rec_state_RA = logData[30];
            rec_mmark = logData[31];
            rec_move_CCL = logData[36];

            // The sensor value at 32 is read as a float or a ushort, depending on the type from
            // the last params packet.
            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                RS_PressureF32 = BitConverter.ToSingle(logData, 32);
            }
            else if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                RS_Seismic16 = BitConverter.ToUInt16(logData, 32);
            }

            // V5x already orders time, depth, tension and speed as the record does, so four runs
            // of bytes copy straight across. Bytes 30 and 31 fill record bytes 14 and 15.
            Array.Copy(logData, 16, rec_rsData, 0, sizeof(UInt32));
            Array.Copy(logData, 20, rec_rsData, 4, sizeof(UInt32));
            Array.Copy(logData, 24, rec_rsData, 8, sizeof(UInt32));
            Array.Copy(logData, 28, rec_rsData, 12, sizeof(UInt16));
            rec_rsData[14] = logData[30];
            rec_rsData[15] = logData[31];
            Array.Copy(logData, 32, rec_rsData, 16, sizeof(UInt32)); 

            AppendRecordLRS();

            IsEnableSaveFileLRS = true;
        }

        /// <summary>
        /// Copies the current record to the write position and advances it by 20. A record that
        /// would cross the end of rs_Data is dropped, so a full buffer stops growing instead of
        /// failing.
        /// </summary>
        private void AppendRecordLRS()
        {
            if (rec_index < 0 || rec_index + LOGDATA_RECORD_SIZE5x > RS_Window.rs_Data.Length)
            {
                return;
            }

            Array.Copy(rec_rsData, 0, RS_Window.rs_Data, rec_index, LOGDATA_RECORD_SIZE5x);
            rec_index += LOGDATA_RECORD_SIZE5x;
        }

        /// <summary>
        /// Turns a kPa reading into the chosen unit in place. For example, 2500 kPa gives 2.5 MPa,
        /// about 25.49 at or about 24.67 atm; kPa leaves it unchanged.
        /// </summary>
        private void ConvertPressure()
        {
            if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_MPA)
            {
                RS_PressureF32 /= 1000.0f;
            }
            else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_AT)
            {
                RS_PressureF32 = RS_PressureF32 * RS_Window.kPa2at;
            }
            else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_ATM)
            {
                RS_PressureF32 = RS_PressureF32 * RS_Window.kPa2atm;
            }
        }

        /// <summary>
        /// Socket callback for each receive. It checks the socket, decodes the Base64 text into
        /// logData under lockRecData, dispatches on signature and command to a parser, tracks marks
        /// and depth-log lines, then re-arms the receive.
        /// </summary>
        public void OnRecievedData(IAsyncResult async_res)
        {
            // Reset first, so an early return or a failed EndReceive leaves 0 and the finally
            // block does not re-arm.
            nBytesRec = 0;

            Socket connection =(Socket)async_res.AsyncState;

            // These failures can't touch the UI from this thread; a flag is left for the next
            // tick, which shows E04 or E05.
            if(connection == null)
            {
                cnnErr_01 = 119;
                return;
            }

            if (!connection.Connected)
            {
                cnnErr_02 = 119;
                return;
            }

            try
            {
                nBytesRec = connection.EndReceive(async_res);

                // Base64 turns every 4 input characters into at most 3 bytes, so this cap keeps
                // the decoded packet inside the 4096-byte logData. For example, 4096 / 3 = 1365
                // and 1365 * 4 = 5460 characters decode to at most 4095 bytes. Larger counts drop
                // the packet without touching any state, and so does a zero count, which means
                // that the device closed the connection: the watchdog, no longer reset, shows it.
                if (nBytesRec <= 0 || nBytesRec > (logData.Length / 3) * 4)
                {
                    return;
                }

                lock (lockRecData)
                {
                    // A decoded packet resets the watchdog, which clears the yellow and red
                    // no-data states on the next tick.
                    wtdRecData = 0;
                    rec_count++;

                    rec_lenght = B64.Base64Decode(logData, rs_EncBuff, nBytesRec);

                    signature_IU = BitConverter.ToUInt32(logData, 0);
                    rec_TypeCmd = logData[4];

                    // V5x packets go to the V5x parsers. Params packets disable alarm display
                    // until the next data packet, and data packets enable it.
                    if (signature_IU == SIGNATURE_V5x)
                    {
                        if ((rec_TypeCmd == ET_WIFI_PAR11) || (rec_TypeCmd == ET_WIFI_PAR22))
                        {
                            RTripInfo.signature_RS = SIGNATURE_V5x;
                            ParserLogParams_V5x();
                            IsEnableRA = false;
                        }
                        else if (rec_TypeCmd == ET_WIFI_DAT44)                      // Data
                        {
                            // Data before a trip-start packet sends a PAR22 request; the data
                            // packet is still parsed and recorded.
                            if (!IsParamsOK)
                            {
                                RS_SendCommand(ET_WIFI_PAR22);
                            }
                            ParserLogData_V5x();

                            // Conversion runs after the parser has copied the raw value into the
                            // record, so only RS_PressureF32 is in display units.
                            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
                            {
                                ConvertPressure();
                            }

                            IsEnableRA = true;
                        }
                    }
                    else if (signature_IU == SIGNATURE_A5)
                    {
                        if ((rec_TypeCmd == ET_WIFI_PAR11) || (rec_TypeCmd == ET_WIFI_PAR22))
                        {
                            // A5-signed packets use the V3x parsers and are stored in RTripInfo
                            // under the V3x signature, which SaveFileLRS writes into the header at
                            // byte 4.
                            RTripInfo.signature_RS = SIGNATURE_V3x;
                            ParserLogParams_V3x();
                            IsEnableRA = false;
                        }
                        else if (rec_TypeCmd == ET_WIFI_DAT44)                      // Data
                        {
                            if (!IsParamsOK)
                            {
                                RS_SendCommand(ET_WIFI_PAR22);
                            }
                            ParserLogData_V3x();

                            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
                            {
                                ConvertPressure();
                            }

                            IsEnableRA = true;
                        }
                    }
                    else if (signature_IU == SIGNATURE_V52)
                    {
                        if ((rec_TypeCmd == ET_WIFI_PAR11) || (rec_TypeCmd == ET_WIFI_PAR22))
                        {
                            RTripInfo.signature_RS = SIGNATURE_V52;
                            ParserLogParams_V52();
                            IsEnableRA = false;
                        }
                        else if (rec_TypeCmd == ET_WIFI_DAT44)                      // Data
                        {
                            if (!IsParamsOK)
                            {
                                RS_SendCommand(ET_WIFI_PAR22);
                            }
                            ParserLogData_V52();

                            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
                            {
                                ConvertPressure();
                            }

                            IsEnableRA = true;
                        }
                    }

                    // The flag makes the next tick paint the mark field red once; the counter
                    // keeps the total.
                    if (rec_mmark > 0)
                    {
                        savedrec_mmark = 119;
                        this.MMarkCount++;
                    }

                    // One line per wall-clock second while recording, e.g. "12:03:07\t1234.50"
                    // plus CRLF. A second in which no packet arrives gets no line.
                    if (IsEnableSAD)
                    {
                        txtDT = DateTime.Now;
                        if (txtSec_Saved != txtDT.Second)
                        {
                            txtSec_Saved = txtDT.Second;

                            //
                            // Глубина спуска прибора
                            //
                            sbSAD_Depth.AppendFormat("{0:d02}:{1:d02}:{2:d02}\t{3:f2}\r\n",
                                txtDT.Hour, txtDT.Minute, txtDT.Second, RS_DepthF32);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors from decoding or parsing are posted to the UI as E03 and turn the
                // indicator red.
                this.Dispatcher.Invoke(DispatcherPriority.Background,
                     new DispatcherOperationCallback(
                    delegate
                    {
                        status_Err.Text = "E03: " + ex.Message + "  (" + ex.Source + ")";
                        txtIndicator_WiFi.Background = Brushes.Red;
                        return null;
                    }), null);
            }
            finally
            {
                // The next receive is armed only once this packet has been decoded, so it can't
                // overwrite rs_EncBuff meanwhile. None is armed after a failed or zero-byte receive.
                // A failure to re-arm is reported through E06 rather than thrown here.
                if (nBytesRec > 0)
                {
                    SetupRecieveCallback(connection);
                }
            }
        }

        // Таймер для опроса

        private void TimerIndicator_Tick(object sender, EventArgs e)
        {
            // Advances the watchdog, reports socket errors and stale data, redraws from the last
            // packet for a known signature, updates mark and alarm panels, and blinks the link and
            // recording indicators. Each early return skips the redraw for that tick.
            ++wtdRecData;

            if (this.MMarkCount > 0)
            {
                this.status_Msg.Text = "** " + MMarkCount.ToString() + " **";
            }

            // Each socket error is shown once, then cleared, and that tick draws nothing else.
            if (cnnErr_01 == 119)
            {
                this.txtIndicator_WiFi.Background = Brushes.Red;
                this.status_Err.Text = "E04: Socket == null.";
                cnnErr_01 = 0;
                return;
            }

            if (cnnErr_02 == 119)
            {
                this.txtIndicator_WiFi.Background = Brushes.Red;
                this.status_Err.Text = "E05: Socket not connected!";
                cnnErr_02 = 0;
                return;
            }

            // More than 35 ticks without data (about 18 s) shows a red alarm, and after a failed
            // re-arm also the E062 line with the time and packet count; more than 5 ticks (about 3
            // s) shows a yellow warning.
            if (wtdRecData > 35)
            {
                txtIndicator_WiFi.Background = Brushes.Red;
                status_Err.Text = "Нет данных от прибора Импульс-У!";

                if (E06_Error == 0x0777)
                {
                    String strErr = String.Format("E062: {0}  {1}", 
                        DateTime.Now.ToShortTimeString(), rec_count.ToString());
                    this.status_Msg.Text = strErr;
                }
                return;
            }

            if (wtdRecData > 5)
            {
                txtIndicator_WiFi.Background = Brushes.Yellow;
                status_Err.Text = "Задержка в получении данных от прибора Импульс-У!";
                return;
            }

            //
            // Проверка сигнатуры пакетов данных/параметров от прибора Импульс-У.
            //
            if( (signature_IU == SIGNATURE_V5x) || (signature_IU == SIGNATURE_V52) )
            {
                E07_Sign = 0;

                // V52 packets are drawn with the V5x display methods, since their parsers fill the
                // same fields.
                if((rec_TypeCmd == ET_WIFI_PAR11)||(rec_TypeCmd == ET_WIFI_PAR22))      // Параметры прибора и настройки скважины
                {
                    DisplayLogParams_V5x();
                }
                else if(rec_TypeCmd == ET_WIFI_DAT44)                       // Данные скважинного прибора в реальном времени
                {
                    DisplayLogData_V5x();
                }
            }
            else if (signature_IU == SIGNATURE_A5)
            {
                E07_Sign = 0;
                if ((rec_TypeCmd == ET_WIFI_PAR11) || (rec_TypeCmd == ET_WIFI_PAR22))      // Параметры прибора и настройки скважины
                {
                    DisplayLogParams_V3x();
                }
                else if (rec_TypeCmd == ET_WIFI_DAT44)                       // Данные скважинного прибора в реальном времени
                {
                    DisplayLogData_V3x();
                }
            }
            else
            {
                // An unknown signature shows E07 with the value in hex and skips the mark, alarm
                // and no-error updates below.
                E07_Sign = 0x77;
                status_Err.Text = ("E07: Неизвестная сигнатура посылки! (" + signature_IU.ToString("X") + ")");
            }
            
            if (E07_Sign == 0)
            {
                // The red mark lasts one tick; the flag is cleared so the next tick returns to
                // light blue unless another mark arrives.
                if (savedrec_mmark > 0)
                {
                    txtMMark.Background = Brushes.Red;
                    savedrec_mmark = 0;
                }
                else
                {
                    txtMMark.Background = Brushes.LightBlue;
                }

                // Repaints only when the state changes. For example, state 0x05 has RA_TEN and
                // RA_DEPTH set: the tension and depth panels turn red, and the jerk and slip
                // labels are hidden.
                if (this.IsEnableRA && this.RA_Save != this.rec_state_RA)
                {
                    if ((rec_state_RA & RA_TEN) == RA_TEN)
                    {
                        this.txtAlarmTen.Background = Brushes.Red;
                    }
                    else
                    {
                        this.txtAlarmTen.Background = Brushes.LightGray;
                    }

                    if ((rec_state_RA & RA_DTEN) == RA_DTEN)
                    {
                        this.txtAlarmDTen.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.txtAlarmDTen.Visibility = Visibility.Hidden;
                    }

                    if ((rec_state_RA & RA_DEPTH) == RA_DEPTH)
                    {
                        this.txtAlarmDepth.Background = Brushes.Red;
                    }
                    else
                    {
                        this.txtAlarmDepth.Background = Brushes.LightGray;
                    }

                    if ((rec_state_RA & RA_SLIP) == RA_SLIP)
                    {
                        this.txtAlarmSlip.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.txtAlarmSlip.Visibility = Visibility.Hidden;
                    }

                    RA_Save = rec_state_RA;
                }

                this.status_Err.Text = "Нет ошибок.";
            }

            // Setup packets blink blue and light blue, trip-start packets hold magenta, and data
            // packets blink green and light green, changing shade each 500 ms tick.
            if (rec_TypeCmd == ET_WIFI_PAR11)
            {
                if (this.bkColor_WiFi == Brushes.Blue)
                {
                    this.bkColor_WiFi = Brushes.LightBlue;
                }
                else
                {
                    this.bkColor_WiFi = Brushes.Blue;
                }
            }
            else if (rec_TypeCmd == ET_WIFI_PAR22)
            {
                this.bkColor_WiFi = Brushes.Magenta;
            }
            else if (rec_TypeCmd == ET_WIFI_DAT44)
            {
                if (this.bkColor_WiFi == Brushes.Green)
                {
                    this.bkColor_WiFi = Brushes.LightGreen;
                }
                else
                {
                    this.bkColor_WiFi = Brushes.Green;
                }
            }

            txtIndicator_WiFi.Background = this.bkColor_WiFi;
            
            // The recording indicator alternates red and light gray on each tick; any other brush,
            // such as the first null, starts at red.
            if (IsEnableSAD)
            {
                if (this.bkColor_SAD == Brushes.Red)
                {
                    this.bkColor_SAD = Brushes.LightGray;
                }
                else if (this.bkColor_SAD == Brushes.LightGray)
                {
                    this.bkColor_SAD = Brushes.Red;
                }
                else this.bkColor_SAD = Brushes.Red;

                txtIndicator_SAD.Background = this.bkColor_SAD;
            }
            // The packet count is refreshed on every tick that reaches here.
            DisplayRecieveDataInfo();
        }

        /// <summary>
        /// Arms one asynchronous receive into rs_EncBuff that calls OnRecievedData. A failure is
        /// posted as E06 and sets E06_Error, which the no-data alarm then reports as E062.
        /// </summary>
        public void SetupRecieveCallback(Socket sock)
        {
            try
            {
                AsyncCallback recieveCallback = new AsyncCallback(OnRecievedData);
                sock.BeginReceive(rs_EncBuff, 0, rs_EncBuff.Length, SocketFlags.None,
                                        recieveCallback, sock);

            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background,
                     new DispatcherOperationCallback(
                    delegate
                    {
                        status_Err.Text = "E06: " + ex.Message;
                        E06_Error = 0x0777;
                        return null;
                    }), null);
            }
        }

        /// <summary>
        /// Sends one of three ASCII text requests, each ended by CRLF, for setup parameters, trip
        /// start or data; there is no send without a socket.
        /// </summary>
        private void RS_SendCommand(int cmd)
        {
            String strSend = null;

            if (cmd == ET_WIFI_PAR11)           // Запрос PAR22
            {
                strSend = "XP11\r\n";
            }
            else if (cmd == ET_WIFI_PAR22)      // Запрос начала рейса
            {
                strSend = "XP22\r\n";
            }
            else if (cmd == ET_WIFI_DAT44)      // Запрос данных от скважинного прибора
            {
                strSend = "XD44\r\n";
            }

            if (rs_Socket == null)
            {
                return;
            }

            byte[] bytesSend = Encoding.ASCII.GetBytes(strSend);
            rs_Socket.Send(bytesSend);
        }

        /// <summary>
        /// Draws a V5x or V52 params packet. A setup packet shows the setup word and clears the
        /// readings, trip fields and alarms. A trip-start packet stores and shows the trip start
        /// and shows or hides the sensor panel. Both then refresh the device fields and alarm
        /// limits.
        /// </summary>
        private void DisplayLogParams_V5x()
        {
            sbText.Length = 0;

            if (rec_TypeCmd == ET_WIFI_PAR11)
            {
                sbText.Append("НАСТРОЙКА");
                txtOptName.Visibility = Visibility.Hidden;
                txtOptValue.Visibility = Visibility.Hidden;
                RS_ClearDashboard();
                RS_ClearParams();
                RS_ClearRA();
            }
            else if (rec_TypeCmd == ET_WIFI_PAR22)
            {
                // ms_time_t holds seconds since 1970 UTC. For example, 86400 gives exactly one day
                // after the epoch. TicksPerSecond is a long, so large second counts do not
                // overflow Int32.
                dt_RTrip = new DateTime(ticks1970 + ms_time_t * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                RTripInfo.ms_time_start = ms_time_t;
                RTripInfo.dt_RTrip = dt_RTrip;
                sbText.AppendFormat("{0} {1}", dt_RTrip.ToShortDateString(), dt_RTrip.ToShortTimeString());

                // The sensor panel is shown only for seismic or pressure sensors;
                // EnablePanelOptSensor also resets the saved value so it is redrawn.
                txtOptSensor.Text = RTripInfo.GetOptSensorName();

                if ((RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_SEISMIC) ||
                    (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE))
                {
                    EnablePanelOptSensor();
                }
                else
                {
                    txtOptName.Visibility = Visibility.Hidden;
                    txtOptValue.Visibility = Visibility.Hidden;
                }
                txtOptSensor.Text = RTripInfo.GetOptSensorName();
            }

            txtVersion.Text = RTripInfo.IU_Version;
            txtBeginRTrip.Text = sbText.ToString();

            txtNumIU.Text = RTripInfo.numDevice.ToString();
            txtCfgIU.Text = RTripInfo.GetConfigDevice();
            txtNumTeam.Text = RTripInfo.numTeam.ToString();
            txtNumWell.Text = RTripInfo.numWell.ToString();
            txtOptSensor.Text = RTripInfo.GetOptSensorName();
            txtAlarmMaxTen.Text = RTripInfo.alarmMaxTen.ToString() + " кг";
            txtAlarmMinDepth.Text = RTripInfo.alarmMinDepth.ToString() + " м";
            txtAlarmMaxDepth.Text = RTripInfo.alarmMaxDepth.ToString() + " м";

            // The gauge is rebuilt only when the scale index differs from the last one applied.
            if (savedIndexScaleTen != IndexScaleTension)
            {
                savedIndexScaleTen = IndexScaleTension;
                RS_SetScaleTension(IndexScaleTension);
            }
        }

        /// <summary>
        /// Draws each reading only when it differs from the value last drawn, which keeps unchanged
        /// gauges and text fields from being reset every 500 ms.
        /// </summary>
        private void DisplayLogData_V5x()
        {
            if (savedDepthF32 != RS_DepthF32)
            {
                savedDepthF32 = RS_DepthF32;
                UpdaterDepth.NewValue = RS_DepthF32;
                txtDepthValue.Text = RS_DepthF32.ToString("F2");
            }

            if (this.rec_alarmDepth_Save != rec_alarmDepth)
            {
                rec_alarmDepth_Save = rec_alarmDepth;
                cgDepth.DialText = rec_alarmDepth.ToString() + " м";
            }

            if (savedrec_speedU16 != rec_speedU16)
            {
                savedrec_speedU16 = rec_speedU16;
                UpdaterSpeed.NewValue = rec_speedU16;
                txtSpeedValue.Text = rec_speedU16.ToString();
            }

            // Movement codes 0, 32 and 64 set the stop, down and up labels; any other code leaves
            // the speed dial text as it was.
            if (this.rec_move_CCLSave != rec_move_CCL)
            {
                rec_move_CCLSave = rec_move_CCL;
                if (rec_move_CCL == 0)
                {
                    cgSpeed.DialText = "Останов";
                }
                else if (rec_move_CCL == 32)
                {
                    cgSpeed.DialText = "Спуск";
                }
                else if (rec_move_CCL == 64)
                {
                    cgSpeed.DialText = "Подъем";
                }
            }

            if (savedTen != rec_tension32)
            {
                savedTen = rec_tension32;
                UpdaterTen.NewValue = rec_tension32;
                txtTenValue.Text = rec_tension32.ToString();
            }

            if (savedrec_DTen16 != rec_DTen16)
            {
                savedrec_DTen16 = rec_DTen16;
                DTenValue.Content = rec_DTen16.ToString();
            }

            if (rec_alarmTen_Save != rec_alarmTen)
            {
                rec_alarmTen_Save = rec_alarmTen;
                cgTen.DialText = rec_alarmTen.ToString() + " кг";
            }

            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                if (savedSeismic16 != RS_Seismic16)
                {
                    savedSeismic16 = RS_Seismic16;
                    txtOptValue.Text = RS_Seismic16.ToString();
                }
            }
            else if(RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                // The label is rebuilt with the value, so a unit change from the menu, which
                // resets the saved value, redraws both.
                if (savedrec_pressure32 != RS_PressureF32)
                {
                    savedrec_pressure32 = RS_PressureF32;

                    this.sbPressVal.Clear();

                    if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_MPA)
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, МПа");
                    }
                    else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_AT)
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, ат");
                    }
                    else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_ATM)
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, атм");
                    }
                    else
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, кПа");
                    }

                    txtOptName.Text = sbPressVal.ToString();
                    txtOptValue.Text = RS_PressureF32.ToString("F2");
                }
            }

            // If a trip start was stored earlier but not shown since the last setup packet, it is
            // drawn once from RTripInfo.ms_time_start.
            if ((IsBeginRTrip == false) && (RTripInfo.ms_time_start != 0))
            {
                sbText.Length = 0;
                dt_RTrip = new DateTime(ticks1970 + RTripInfo.ms_time_start * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                sbText.AppendFormat("{0} {1}", dt_RTrip.ToShortDateString(), dt_RTrip.ToShortTimeString());
                txtBeginRTrip.Text = sbText.ToString();
                IsBeginRTrip = true;
            }
        }

        /// <summary>
        /// Draws a V3x params packet: setup mode clears the dashboard, and a trip-start packet
        /// stores the start time. V3x params carry no alarm limits or sensor type, so those come
        /// from data packets.
        /// </summary>
        private void DisplayLogParams_V3x()
        {
            sbText.Clear();

            if (rec_TypeCmd == ET_WIFI_PAR11)
            {
                sbText.Append("НАСТРОЙКА");
                txtOptName.Visibility = Visibility.Hidden;
                txtOptValue.Visibility = Visibility.Hidden;
                RS_ClearDashboard();
                RS_ClearParams();
                RS_ClearRA();
            }
            else if (rec_TypeCmd == ET_WIFI_PAR22)
            {
                dt_RTrip = new DateTime(ticks1970 + ms_time_t * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

                RTripInfo.ms_time_start = ms_time_t;
                RTripInfo.dt_RTrip = dt_RTrip;

                sbText.AppendFormat("{0} {1}", dt_RTrip.ToShortDateString(), dt_RTrip.ToShortTimeString());
            }

            this.txtVersion.Text = RTripInfo.IU_Version;
            this.txtNumIU.Text = RTripInfo.numDevice.ToString();
            this.txtNumWell.Text = RTripInfo.numWell.ToString();
            this.txtNumTeam.Text = RTripInfo.numTeam.ToString();
            this.txtBeginRTrip.Text = sbText.ToString();
            
            if (this.savedIndexScaleTen != IndexScaleTension)
            {
                this.savedIndexScaleTen = IndexScaleTension;
                RS_SetScaleTension(IndexScaleTension);
            }
        }

        /// <summary>
        /// Same change-only drawing as the V5x version. It also copies the alarm limits from each
        /// packet into the limit text fields and takes the sensor type from the packet.
        /// </summary>
        private void DisplayLogData_V3x()
        {
            if (savedDepthF32 != RS_DepthF32)
            {
                savedDepthF32 = RS_DepthF32;
                UpdaterDepth.NewValue = RS_DepthF32;
                txtDepthValue.Text = RS_DepthF32.ToString("F2");
            }
            
            if(this.rec_alarmDepth_Save != this.rec_alarmDepth)
            {
                this.rec_alarmDepth_Save = rec_alarmDepth;
                cgDepth.DialText = rec_alarmDepth.ToString() + " м";
                this.txtAlarmMaxDepth.Text = rec_alarmDepth.ToString() + "  м";
            }

            if (savedTen != rec_tension32)
            {
                savedTen = rec_tension32;
                UpdaterTen.NewValue = rec_tension32;
                txtTenValue.Text = rec_tension32.ToString();
            }

            if (savedrec_DTen16 != rec_DTen16)
            {
                savedrec_DTen16 = rec_DTen16;
                DTenValue.Content = rec_DTen16.ToString();
            }

            if (this.rec_alarmTen_Save != rec_alarmTen)
            {
                this.rec_alarmTen_Save = rec_alarmTen;
                cgTen.DialText = rec_alarmTen.ToString() + " кг";
                this.txtAlarmMaxTen.Text = rec_alarmTen.ToString() + " кг";
            }
			
            if (savedrec_speedU16 != rec_speedU16)
            {
                savedrec_speedU16 = rec_speedU16;
                UpdaterSpeed.NewValue = rec_speedU16;
                txtSpeedValue.Text = rec_speedU16.ToString();
            }
            
            if (this.rec_move_CCLSave != rec_move_CCL)
            {
                rec_move_CCLSave = rec_move_CCL; 
                if (rec_move_CCL == 0)
                {
                    cgSpeed.DialText = "Останов";
                }
                else if (rec_move_CCL == 32)
                {
                    cgSpeed.DialText = "Спуск";
                }
                else if (rec_move_CCL == 64)
                {
                    cgSpeed.DialText = "Подъем";
                }
            }

            // Decides sensor panel visibility after each V3x params packet, which resets
            // savedOptType; the saved type is not updated here.
            if (savedOptType != optTypeV3x)
            {
                if ((optTypeV3x == TypeOptionalSensors.SENSOR_SEISMIC)||
                    (optTypeV3x == TypeOptionalSensors.SENSOR_PRESSURE))
                {
                    EnablePanelOptSensor();
                }
                else
                {
                    txtOptName.Visibility = Visibility.Hidden;
                    txtOptValue.Visibility = Visibility.Hidden;
                }
            }

            RTripInfo.TypeOptSensor = optTypeV3x;
            txtOptSensor.Text = RTripInfo.GetOptSensorName();

            // Rounds the seismic value down to the chosen step: with 1234, the 100 step gives 1200
            // and the 10 step gives 1230; otherwise the raw value is shown.
            if (optTypeV3x == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                Int32 opX = RS_Seismic16;
                if (userSettings.DisplaySensSeismic == DisplayValueSeismic.DISPLAY_ONLY_100)
                {
                    opt_seismic_value = (UInt16)(opX / 100);
                    opt_seismic_value *= 100;
                }
                else if (userSettings.DisplaySensSeismic == DisplayValueSeismic.DISPLAY_100_10)
                {
                    opt_seismic_value = (UInt16)(opX / 10);
                    opt_seismic_value *= 10;
                }
                else
                {
                    opt_seismic_value = RS_Seismic16;
                }

                if (savedSeismic16 != opt_seismic_value)
                {
                    savedSeismic16 = opt_seismic_value;
                    txtOptValue.Text = opt_seismic_value.ToString();
                }
            }
            else if(optTypeV3x == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                if (savedrec_pressure32 != RS_PressureF32)
                {
                    savedrec_pressure32 = RS_PressureF32;

                    this.sbPressVal.Clear();

                    if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_MPA)
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, МПа");
                    }
                    else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_AT)
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, ат");
                    }
                    else if (userSettings.DisplaySensPressure == DisplayValuePressure.DISPLAY_ATM)
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, атм");
                    }
                    else
                    {
                        this.sbPressVal.Append("Скважинное\nдавление, кПа");
                    }

                    txtOptName.Text = sbPressVal.ToString();
                    txtOptValue.Text = RS_PressureF32.ToString("F2");
                }
            }

            if ( (IsBeginRTrip == false) && (RTripInfo.ms_time_start != 0) )
            {
                sbText.Length = 0;
                dt_RTrip = new DateTime(ticks1970 + RTripInfo.ms_time_start * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                sbText.AppendFormat("{0} {1}", dt_RTrip.ToShortDateString(), dt_RTrip.ToShortTimeString());
                txtBeginRTrip.Text = sbText.ToString();
                IsBeginRTrip = true;
            }
        }

        /// <summary>
        /// Shows the running packet count in the connection status field.
        /// </summary>
        private void DisplayRecieveDataInfo()
        {
            sbMsg.Clear();
            sbMsg.AppendFormat(" Прием данных: {0}", rec_count.ToString());

            this.status_Cnn.Text = sbMsg.ToString();
        }

        /// <summary>
        /// Writes the last command byte in hex with the decoded length and packet count to the
        /// connection status field.
        /// </summary>
        private void DisplayDebugInfo()
        {
            sbMsg.Clear();
            sbMsg.AppendFormat("rec_TypeCmd = {0};rec_lenght = {1};rec_count = {2}",
                                rec_TypeCmd.ToString("X"), rec_lenght.ToString(), rec_count.ToString());

            this.status_Cnn.Text = sbMsg.ToString();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RS_ExitApp();
        }

        /// <summary>
        /// Empties the header and all record space and puts the write position just past the
        /// header. Later records start a new file from record 0.
        /// </summary>
        private void RS_InitDataLRS()
        {
            Array.Clear(rs_Header, 0, LOGDATA_HEADER_SIZE5x);
            Array.Clear(rs_Data,   0, MAX_LOGDATA_SIZE2);

            rec_index   = LOGDATA_HEADER_SIZE5x;

            IsEnableSaveFileLRS = false;
        }

        /// <summary>
        /// Creates each of the five data folders named in the application settings if it is
        /// missing, in order; the first one that can't be created shows a message and ends the
        /// check.
        /// </summary>
        private void RS_CheckFolders()
        {
            Boolean isExists = false;

            isExists = System.IO.Directory.Exists(Settings.Default.def_path_IU);
            if (!isExists)
            {
                DirectoryInfo di = System.IO.Directory.CreateDirectory(Settings.Default.def_path_IU);
                if(!di.Exists)
                {
                    MessageBox.Show("Невозможно создать основную папку файлов прибора Импульс-У\n Задайте другое место хранения папки файлов прибора Импульс-У");
                    return;
                }
            }

            isExists = System.IO.Directory.Exists(Settings.Default.def_path_IU_Data);
            if (!isExists)
            {
                DirectoryInfo di = System.IO.Directory.CreateDirectory(Settings.Default.def_path_IU_Data);
                if (!di.Exists)
                {
                    MessageBox.Show("Невозможно создать папку архива файлов прибора Импульс-У\n Задайте другое место хранения папки архива файлов прибора Импульс-У.");
                    return;
                }
            }

            isExists = System.IO.Directory.Exists(Settings.Default.path_IU_Data_LOG);
            if (!isExists)
            {
                DirectoryInfo di = System.IO.Directory.CreateDirectory(Settings.Default.path_IU_Data_LOG);
                if (!di.Exists)
                {
                    MessageBox.Show("Невозможно создать папку c файлами прибора Импульс-У (*.LOG)\n Задайте другое место хранения папки файлов прибора Импульс-У.");
                    return;
                }
            }

            isExists = System.IO.Directory.Exists(Settings.Default.path_IU_Data_SAD);
            if (!isExists)
            {
                DirectoryInfo di = System.IO.Directory.CreateDirectory(Settings.Default.path_IU_Data_SAD);
                if (!di.Exists)
                {
                    MessageBox.Show("Невозможно создать папку c файлами автономного прибора (*.TXT)\n Задайте другое место хранения папки c файлами автономного прибора.");
                    return;
                }
            }

            isExists = System.IO.Directory.Exists(Settings.Default.path_IU_Data_BIN);
            if (!isExists)
            {
                DirectoryInfo di = System.IO.Directory.CreateDirectory(Settings.Default.path_IU_Data_BIN);
                if (!di.Exists)
                {
                    MessageBox.Show("Невозможно создать папку c файлами прибора Импульс-У\n (*.BIN - старый формат данных).\n Задайте другое место хранения папки c файлами старого формата данных.");
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the next file index for today: it counts up on the same day of the month, wraps
        /// from 255 to 0, and starts at 0 on a new day. For example, a second save on the same day
        /// after index 0 gets 1.
        /// </summary>
        private Int32 RS_GetIndexFileLRS()
        {
            Int32 day = DateTime.Now.Day;

            if (day == userSettings.IndexDayLRS)
            {
                if (userSettings.IndexFileLRS >= 0xff)
                {
                    userSettings.IndexFileLRS = 0;
                }
                else
                {
                    userSettings.IndexFileLRS++;
                }
            }
            else
            {
                userSettings.IndexDayLRS = day;
                userSettings.IndexFileLRS = 0;
            }

            return userSettings.IndexFileLRS;
        }

        /// <summary>
        /// Same counter logic as RS_GetIndexFileLRS, but with its own day and index settings for
        /// text files.
        /// </summary>
        private Int32 RS_GetIndexFileSAD()
        {
            Int32 day = DateTime.Now.Day;

            if (day == userSettings.IndexDaySAD)
            {
                if (userSettings.IndexFileSAD >= 0xff)
                {
                    userSettings.IndexFileSAD = 0;
                }
                else
                {
                    userSettings.IndexFileSAD++;
                }
            }
            else
            {
                userSettings.IndexDaySAD = day;
                userSettings.IndexFileSAD = 0;
            }

            return userSettings.IndexFileSAD;
        }

        /// <summary>
        /// Builds the 96-byte header from RTripInfo and the last record time, places it in front of
        /// the collected records, and writes header plus records to the LRS folder. For example, 3
        /// records write 96 + 60 = 156 bytes.
        /// </summary>
        private void SaveFileLRS()
        {
            Int32 ix_file = RS_GetIndexFileLRS();

            // At least two digits, so a trip start that was never shown (year 1) gives "01".
            String strYear = RTripInfo.dt_RTrip.Year.ToString("d2");
            Char ch1 = strYear[strYear.Length - 1];
            Char ch2 = strYear[strYear.Length - 2];

            // Name is day, month, the last two year digits and the index in two hex digits. For
            // example, day 5, month 3 and index 10 give "0503", the year digits, then "0A.LRS".
            String strFileLRS = string.Format("{0:d02}{1:d02}{2:c}{3:c}{4:X2}.LRS",
                RTripInfo.dt_RTrip.Day, RTripInfo.dt_RTrip.Month, ch2, ch1, ix_file);

            //--------  v6.0  ---Шапка-------
            Byte[] bytes_Signatura = BitConverter.GetBytes(SIGNATURE_RS60);
            // Header layout: file signature at 0, device signature at 4, device number at 12, trip
            // start at 16, last record time at 20, configuration at 24, sensor type at 28, well at
            // 32, team at 48, depth limits at 64 and 68, tension limit at 72, and a fixed value at
            // 88.
            Byte[] bytes_Factory = BitConverter.GetBytes(RTripInfo.signature_RS);

            Byte[] bytes_Time1970 = BitConverter.GetBytes(1635017060);

            Byte[] bytes_tmp = new Byte[sizeof(UInt32)];

            Array.Copy(bytes_Signatura, 0, rs_Header, 0, 4);
            Array.Copy(bytes_Factory, 0, rs_Header, 4, 4);

            bytes_tmp = BitConverter.GetBytes(RTripInfo.numDevice);
            Array.Copy(bytes_tmp, 0, rs_Header, 12, 4);

            bytes_tmp = BitConverter.GetBytes(RTripInfo.ms_time_start);
            Array.Copy(bytes_tmp, 0, rs_Header, 16, 4);

            bytes_tmp = BitConverter.GetBytes(rec_ms_time);
            Array.Copy(bytes_tmp, 0, rs_Header, 20, 4);

            bytes_tmp = BitConverter.GetBytes(RTripInfo.configDevice);
            Array.Copy(bytes_tmp, 0, rs_Header, 24, 4);

            UInt16 opt_sensor = (UInt16)RTripInfo.TypeOptSensor;
            Byte[] bytes_optSensor = BitConverter.GetBytes(opt_sensor);
            Array.Copy(bytes_optSensor, 0, rs_Header, 28, 2);       // 28

            bytes_tmp = BitConverter.GetBytes(RTripInfo.numWell);
            Array.Copy(bytes_tmp, 0, rs_Header, 32, 4);             // 32

            bytes_tmp = BitConverter.GetBytes(RTripInfo.numTeam);
            Array.Copy(bytes_tmp, 0, rs_Header, 48, 4);             // 48

            bytes_tmp = BitConverter.GetBytes(RTripInfo.alarmMinDepth);
            Array.Copy(bytes_tmp, 0, rs_Header, 64, 4);             // 64

            bytes_tmp = BitConverter.GetBytes(RTripInfo.alarmMaxDepth);
            Array.Copy(bytes_tmp, 0, rs_Header, 68, 4);             // 68

            bytes_tmp = BitConverter.GetBytes(RTripInfo.alarmMaxTen);
            Array.Copy(bytes_tmp, 0, rs_Header, 72, 4);             // 72

            Array.Copy(bytes_Time1970, 0, rs_Header, 88, 4);

            // rs_Data already holds the records after byte 96, so one write of rec_index bytes
            // covers both parts.
            Array.Copy(rs_Header, 0, RS_Window.rs_Data, 0, LOGDATA_HEADER_SIZE5x);

            sbFilename_LRS.Length = 0;
            sbFilename_LRS.AppendFormat("{0}\\{1}", userSettings.path_IU_Data_LRS, strFileLRS);

            try
            {
                // FileMode.Create replaces any file of the same name; write errors are shown in a
                // message box and end the save.
                using (System.IO.FileStream fs = new System.IO.FileStream(sbFilename_LRS.ToString(), System.IO.FileMode.Create))
                {
                    fs.Write(RS_Window.rs_Data, 0, rec_index);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, ex.Source);
                return;
            }

            // The message reports whether the file exists after the write.
            if (System.IO.File.Exists(sbFilename_LRS.ToString()))
            {
                MessageBox.Show("Данные сохранены в файле:\n" + sbFilename_LRS.ToString());
            }
            else
            {
                MessageBox.Show("Ошибка при сохранении файла:\n" + sbFilename_LRS.ToString());
            }
        }

        /// <summary>
        /// Writes the depth log to the text folder and clears the depth lines, keeping the start
        /// line. An empty log writes no file and shows nothing.
        /// </summary>
        private void SaveFileSAD()
        {
            if (this.sbSAD_Depth.Length == 0)
            {
                return;
            }

            // The index advances only when there is something to write.
            Int32 ix_file = RS_GetIndexFileSAD();

            String strYear = RTripInfo.dt_RTrip.Year.ToString("d2");
            Char ch1 = strYear[strYear.Length - 1];
            Char ch2 = strYear[strYear.Length - 2];

            String strFileTxt = string.Format("{0:d02}{1:d02}{2:c}{3:c}{4:X2}.txt",
                RTripInfo.dt_RTrip.Day, RTripInfo.dt_RTrip.Month, ch2, ch1, ix_file);

            String strTxtVersion = "### EXPORT FROM SPS-2 RESIST VERSION 3.0\r\n";

            sbFilename_Txt.Length = 0;
            sbFilename_Txt.AppendFormat("{0}\\{1}", userSettings.path_IU_Data_SAD, strFileTxt);

            FileInfo TxtFile = new FileInfo(sbFilename_Txt.ToString());

            // Held so that no depth line is appended between the write and the clearing.
            lock (lockRecData)
            {
                // Output is a version line, the record start line, then one time and depth line
                // per second.
                using (System.IO.StreamWriter outfile = TxtFile.CreateText())
                {
                    outfile.Write(strTxtVersion);
                    outfile.Write(this.sbSAD_DT.ToString());
                    outfile.Write(sbSAD_Depth.ToString());
                }
            
                this.sbSAD_Depth.Length = 0;
            }

            MessageBox.Show("Данные сохранены в файле:\n" + sbFilename_Txt.ToString());
        }

        //
        //  ===================  Handler Buttons & Menu Items ================
        //
        //--------------------  Menu Click handlers -------------------------------
        #region "Menu Click handlers"
        private void Button_OpenWiFiCnn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the connection; the same path as the menu item.
            RS_SocketConnect();
        }


        /// <summary>
        /// Opens a new non-modal graph window for the current sensor type on each click; with no
        /// such sensor, nothing opens.
        /// </summary>
        private void Button_ShowGraphSensor_Click(object sender, RoutedEventArgs e)
        {
            if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_SEISMIC)
            {
                seismicWnd = new PanelSeismicGraph(this);
                seismicWnd.Owner = this;
                seismicWnd.Show();
            }
            else if (RTripInfo.TypeOptSensor == TypeOptionalSensors.SENSOR_PRESSURE)
            {
                pressureWnd = new PanelPressureGraph(this);
                pressureWnd.Owner = this;
                pressureWnd.Show();
            }
        }

        /// <summary>
        /// Saves the collected records, then empties the buffer, so the next save holds only
        /// records collected after this one.
        /// </summary>
        private void MenuItem_SaveLogData_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEnableSaveFileLRS)
            {
                MessageBox.Show("Нет данных для сохранения!",
                    "Ошибка оператора", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SaveFileLRS(); 
            // Runs after SaveFileLRS returns, whatever the outcome of the write.
            RS_InitDataLRS();
        }

        private void MenuItem_SaveAsLogData_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuItem_OpenWiFiCnn_Click(object sender, RoutedEventArgs e)
        {
            RS_SocketConnect();
        }

        private void MenuItem_CloseWiFiCnn_Click(object sender, RoutedEventArgs e)
        {
            RS_SocketDisconnect();
        }

        /// <summary>
        /// Asks the device to resend its trip-start parameters.
        /// </summary>
        private void MenuItem_RequestPAR22_Click(object sender, RoutedEventArgs e)
        {
            RS_SendCommand(ET_WIFI_PAR22);
        }

        /// <summary>
        /// Each unit item takes effect only when checked: it stores the unit, unchecks the other
        /// three and resets the saved pressure so the next tick redraws it. Readings already
        /// received keep the unit they were converted to.
        /// </summary>
        private void MenuItem_ViewPresskPa_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            if (menu.IsChecked)
            {
                userSettings.DisplaySensPressure = DisplayValuePressure.DISPLAY_kPA;
                mi_ViewPressMPa.IsChecked = false;
                mi_ViewPressATM.IsChecked = false;
                mi_ViewPressAT.IsChecked = false;

                savedrec_pressure32 = -1;
            } 
        }

        private void MenuItem_ViewPressMPa_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            if (menu.IsChecked)
            {
                userSettings.DisplaySensPressure = DisplayValuePressure.DISPLAY_MPA;
                mi_ViewPresskPa.IsChecked = false;
                mi_ViewPressATM.IsChecked = false;
                mi_ViewPressAT.IsChecked = false;

                savedrec_pressure32 = -1;
            }
        }

        private void MenuItem_ViewPressAT_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            if (menu.IsChecked)
            {
                userSettings.DisplaySensPressure = DisplayValuePressure.DISPLAY_AT;
                mi_ViewPressATM.IsChecked = false;
                mi_ViewPresskPa.IsChecked = false;
                mi_ViewPressMPa.IsChecked = false;
                savedrec_pressure32 = -1;
            }
        }

        private void MenuItem_ViewPressATM_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            if (menu.IsChecked)
            {
                userSettings.DisplaySensPressure = DisplayValuePressure.DISPLAY_ATM;
                mi_ViewPressAT.IsChecked = false;
                mi_ViewPresskPa.IsChecked = false;
                mi_ViewPressMPa.IsChecked = false;
                savedrec_pressure32 = -1;
            }
        }

        /// <summary>
        /// Opens the options window modally, so the main window waits until it closes.
        /// </summary>
        private void MenuItem_OptionsApp_Click(object sender, RoutedEventArgs e)
        {
            PanelOptions options = new PanelOptions(this);
            options.Owner = this;
            options.ShowDialog();
        }

        private void MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            PanelAbout about = new PanelAbout(this);
            about.Owner = this;
            about.Show();
        }

        /// <summary>
        /// Mirrors the menu check state into the static EnableEmulator flag.
        /// </summary>
        private void MenuItem_EmulatorSeismic_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            if (menu.IsChecked)
            {
                EnableEmulator = 0x77;
            }
            else
            {
                EnableEmulator = 0;
            }
        }

        /// <summary>
        /// Shows or hides the depth-recording toolbar to match the menu check state.
        /// </summary>
        private void MenuItem_ControlPanel_SAD_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = (MenuItem)sender;
            if (m.IsChecked)
            {
                tbar_panel_SAD.Visibility = Visibility.Visible;
                return;
            }
            tbar_panel_SAD.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Recording starts only while data packets are arriving: it writes the start line with the
        /// current time, empties earlier depth lines and enables per-second logging in
        /// OnRecievedData.
        /// </summary>
        private void Button_StartRecord_SAD_Click(object sender, RoutedEventArgs e)
        {
            if (rec_TypeCmd == ET_WIFI_DAT44)
            {
                DateTime t = DateTime.Now;

                this.sbSAD_DT.Length = 0;
                this.sbSAD_DT.AppendFormat("## Record : {0:d2}.{1:d2}.{2:d4}  {3:d2}:{4:d2}:{5:d2}   Interval = 1 sec\r\n",
                    t.Day, t.Month, t.Year, t.Hour, t.Minute, t.Second);

                this.sbSAD_Depth.Length = 0;
                this.IsEnableSAD = true;
            }
        }

        private void MenuItem_StartRecord_SAD_Click(object sender, RoutedEventArgs e)
        {
            if (rec_TypeCmd == ET_WIFI_DAT44)
            {
                DateTime t = DateTime.Now;

                this.sbSAD_DT.Length = 0;
                this.sbSAD_DT.AppendFormat("## Record : {0:d2}.{1:d2}.{2:d4}  {3:d2}:{4:d2}:{5:d2}   Interval = 1 sec\r\n",
                    t.Day, t.Month, t.Year, t.Hour, t.Minute, t.Second);

                this.sbSAD_Depth.Length = 0;
                this.IsEnableSAD = true;
            }
        }

        /// <summary>
        /// Stops logging and resets the indicator. With auto-save on, it writes the text file, and
        /// an empty log is skipped.
        /// </summary>
        private void Button_StopRecord_SAD_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnableSAD = false;
            this.txtIndicator_SAD.Background = Brushes.LightGray;

            if(userSettings.check_AutoSaveSAD)
            {
                SaveFileSAD();
            }
        }

        private void MenuItem_StopRecord_SAD_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnableSAD = false;
            this.txtIndicator_SAD.Background = Brushes.LightGray;

            if (userSettings.check_AutoSaveSAD)
            {
                SaveFileSAD();
            }
        }

        /// <summary>
        /// Writes the depth log to the text folder whether or not recording has stopped.
        /// </summary>
        private void Button_SaveTXT_SAD_Click(object sender, RoutedEventArgs e)
        {
            SaveFileSAD();
        }

        private void MenuItem_SaveTXT_SAD_Click(object sender, RoutedEventArgs e)
        {
            SaveFileSAD();
        }

        /// <summary>
        /// Lets the user pick a path and writes the same content as SaveFileSAD there, then clears
        /// the depth lines under lockRecData. The per-day file counter is not used.
        /// </summary>
        private void MenuItem_SaveAsTXT_SAD_Click(object sender, RoutedEventArgs e)
        {
            String strTxtVersion = "### EXPORT FROM SPS-2 RESIST VERSION 3.0\r\n";

            SaveFileDialog saveFile = new SaveFileDialog();

            saveFile.InitialDirectory = "C:\\Impulse-U";

            saveFile.FileName = "tmp.SAD";

            // A cancelled dialog writes nothing.
            if (saveFile.ShowDialog() == true)
            {
                sbFilename_Txt.Length = 0;
                sbFilename_Txt.AppendFormat("{0}", saveFile.FileName);

                FileInfo TxtFile = new FileInfo(sbFilename_Txt.ToString());

                lock (lockRecData)
                {
                    using (System.IO.StreamWriter outfile = TxtFile.CreateText())
                    {
                        outfile.Write(strTxtVersion);
                        outfile.Write(this.sbSAD_DT.ToString());
                        outfile.Write(sbSAD_Depth.ToString());
                    }

                    this.sbSAD_Depth.Length = 0;
                }

                MessageBox.Show("Данные сохранены в файле:\n" + sbFilename_Txt.ToString());
            }
        }
        #endregion End "Menu Click Handlers"
    }
}
