/*
 * Drives one KG836URJP keyboard: it keeps profiles in a per-layout LiteDB database, relays UI
 * requests over the message bus to the device service as pipe-1.0 messages, and turns device
 * events back into UI updates. The constructor wires the bus listeners. OnDeviceConnected then
 * either builds profiles from an embedded default or asks the service to sync, and the reply
 * reaches OnMessage and ProcessProfile. profileid_list and profileType_list are parallel lists
 * that mirror the stored profiles, and ChenckProfileType reads them to block device writes unless
 * the active profile has type 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiteDB;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG836URJP.Hid;
using Galbetor.Module.KG836URJP.Protocol;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Microsoft.Win32.SafeHandles;
using Legion.Haller;
using NLog;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG836URJP
{
    public partial class DeviceClient : BaseDeviceClient
    {

        /// <summary>
        /// Ids of the stored profiles, kept in the same order as profileType_list so one index
        /// addresses both. ProcessProfile and OnDeviceConnected rebuild it from FindAll, and
        /// CreateProfile, DeleteProfile and ChangeProfile edit it.
        /// </summary>
        private List<ObjectId> profileid_list = new List<ObjectId>();
        /// <summary>
        /// Profile type for each entry of profileid_list. Types 1 to 3 are the ones
        /// ChenckProfileType accepts and the device index messages use, while CreateProfile adds 0.
        /// </summary>
        private List<int> profileType_list = new List<int>();
        /// <summary>
        /// Returned by ProfileCountLimitation; OnDeviceConnected lowers it to 1 when the firmware
        /// version check passes.
        /// </summary>
        private int profileCountMax = 0x0FFFFFFF;

        // Device constructor registe Message Bus(Event Driven)
        // All writer method is function Device with cmd like write_led, write_key_matrix etc
        // the profile data already in memory
        // 1. give the default action from data
        // when profile is change, convert to the cmd to update to device
        public DeviceClient(PrimitiveDevice device)
            : base(device)
        {

            // Must run first, because it sets CurrentDatabase and ProfilesCollection, which the
            // macro manager and the configuration lookup below read.
            LoadDatabase();
            CurrentKeyQueue = new HashSet<ushort>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange(); // Important !! Make json context funtion change
            // Configuration is stored in a collection named per keyboard layout, so each layout
            // keeps its own active profile; only the first document is used.
            var cf = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG836URJPExtra.GetKG836URJPKeyboardLayout(Device).ToString());
            CurrentConfiguration = cf.FindAll().FirstOrDefault();
            // On first run an empty configuration is created, bound to the collection and stored
            // at once; otherwise the stored one is bound.
            if (CurrentConfiguration == null) {
                CurrentConfiguration = new Configuration();
                cf.EnableOpeartion(CurrentConfiguration);
                CurrentConfiguration.Upsert();
            } else
                cf.EnableOpeartion(CurrentConfiguration);            
            // Registered under the layout-aware name, so this configuration can be resolved from
            // the Splat locator.
            Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration, KG836URJPExtra.GetKG836URJPLayoutAwareableName(Device));

            // Message from UI to change key action, and wait to be reflect in Key_Heardler
            Bus.Listen<ValueTuple<IDeviceButtonAction, IBareButtonAction>>("ChangeKeyAction")
                .Subscribe((param) => {
                    // Re-sends the edit with the selected profile and the current
                    // DefaultProfileData attached. DefaultProfileData is still null if no sync or
                    // default load has happened yet.
                    Bus.SendMessage(new ValueTuple<IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[]>(DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction");
                })
                .DisposeWith(Disposables);
            Bus.Listen<ValueTuple<IDeviceButtonAction, IBareButtonAction>>("ChangeKeyAction_Fn")
                .Subscribe((param) => {
                    // Same forwarding for the Fn layer, which GenerateKeyActionContextMenu_Fn
                    // selects by sending to ChangeKeyAction_Fn.
                    Bus.SendMessage(new ValueTuple<IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[]>(DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction_Fn");
                })
                .DisposeWith(Disposables);

            Bus.Listen<ValueTuple<IDeviceButtonAction, IBareButtonAction, string, string>>("ChangeTriggerPoint")
                .Subscribe((param) => {
                    // Trigger-point edits get the same profile and default data added, with the
                    // two strings kept at the end.
                    Bus.SendMessage(new ValueTuple<IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[], string, string>(DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData, param.Item3, param.Item4), "ProfileChangeTriggerPoint");
                })
                .DisposeWith(Disposables);

            // Receives the nested tuple built by the Trigger menu command and spreads it into a
            // wider one. Item7 and the first Rest item become the two leading arrays of the new
            // eight-item inner tuple, the bools and strings follow, and DefaultProfileData sits
            // alone in the innermost tuple.
            Bus.Listen<ValueTuple<IDeviceButtonAction, int, byte[], byte[], byte[], byte[], byte[], ValueTuple<byte[], bool, string, bool, string, bool>>>("ChangeKeyTrigger")
                .Subscribe((param) => {
                    Bus.SendMessage(new ValueTuple<IRoutableDeviceProfile, IDeviceButtonAction, int, byte[], byte[], byte[], byte[], ValueTuple<byte[], byte[], bool, string, bool, string, bool, ValueTuple<byte[]>>>(DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, param.Item3, param.Item4, param.Item5, param.Item6, new ValueTuple<byte[], byte[], bool, string, bool, string, bool, ValueTuple<byte[]>>(param.Item7, param.Rest.Item1, param.Rest.Item2, param.Rest.Item3, param.Rest.Item4, param.Rest.Item5, param.Rest.Item6, new ValueTuple<byte[]>(DefaultProfileData))), "ProfileChangeKeyTrigger");
                })
                .DisposeWith(Disposables);

            // Any ButtonFocusable message, whatever its text, only reruns
            // ProfileView.SetButtonClick.
            Bus.Listen<String>("ButtonFocusable")
                .Subscribe((data) => {
                    ProfileView.SetButtonClick();
                })
                .DisposeWith(Disposables);

            // Message from UI to write the given packet to profile data
            // the dispose of message bus is not mandatory , but I added for mind safe
            var Client = Locator.Current.GetService<IDeamonClient>();

            // The write listeners below share one pattern: they give up unless ChenckProfileType
            // passes, wrap the value in a JObject, and send a Method 1 pipe-1.0 message for this
            // device's session to a /kg836urjp path.
            Bus.Listen<int>("WriteUsbBackLightPacket")
                .Subscribe((usb_backlight) => {
                    if (!ChenckProfileType()){
                        return;
                    }
                    var content = new JObject(new JProperty("usb_backlight", usb_backlight));
                    // Most writes here pass 1000 as the second SendMessage argument; the key
                    // matrix write below computes its own value.
                    Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/usb_backlight", Method = 1, Session = Device.Session, Content = content }, 1000);
                })
                .DisposeWith(Disposables);

            Bus.Listen<string>("WriteGameModePacket")
                .Subscribe((game_mode) => {
                    if (!ChenckProfileType()){
                        return;
                    }
                    var content = new JObject(new JProperty("game_mode", game_mode));
                    Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/game_mode", Method = 1, Session = Device.Session, Content = content }, 1000);
                })
                .DisposeWith(Disposables);

            // Lighting is the only write that skips its check while isLight_Change_Syc is
            // positive. Each such message only decrements the counter, so after a device light
            // event the next lighting write is dropped instead of sent.
            Bus.Listen<string>("WriteLightingPacket")
                .Subscribe((lignting) => {
                    var content = new JObject(new JProperty("lighting", lignting));
                    byte[] rawRadioAction = Convert.FromBase64String(lignting);
                    if (isLight_Change_Syc <= 0) {
                        if (ChenckProfileType()) {
                            Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/lighting", Method = 1, Session = Device.Session, Content = content }, 1000);
                        }
                    } else {
                        isLight_Change_Syc--;
                    }
                })
                .DisposeWith(Disposables);

            // The key matrix string goes out together with the macro count it carries.
            Bus.Listen<ValueTuple<string, int>>("WriteKeyMatrixPacket")
                .Subscribe((packet) => {
                    if (!ChenckProfileType()){
                        return;
                    }
                    var content = new JObject(new JProperty("matrix", packet.Item1), new JProperty("macro_count", packet.Item2));
                    // The second SendMessage argument grows with the macro count: 120 plus 480 per
                    // macro. So 0 macros give 120 and 2 macros give 1080.
                    int delaytime = 20 * 6 + packet.Item2 * 4 * 20 * 6;
                    Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/key_matrix", Method = 1, Session = Device.Session, Content = content }, delaytime);
                })
                .DisposeWith(Disposables);

            // Raw write_data payload from the UI. SynProfileData and SetMES_SN use the same path
            // for their own blocks.
            Bus.Listen<string>("WriteWriteActionPoint")
                .Subscribe((data) => {
                    if (!ChenckProfileType()){
                        return;
                    }
                    var content = new JObject(new JProperty("data", data));
                    Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/write_data", Method = 1, Session = Device.Session, Content = content }, 1000);
                })
                .DisposeWith(Disposables);

            Bus.Listen<Unit>("WriteCalibrationTunningCommand")
                .Subscribe((_) => {
                    CalibrationTunning();
                })
                .DisposeWith(Disposables);

        }

        /// <summary>
        /// Returns true only when the active profile id is found in profileid_list and its parallel
        /// type lies in 1..3. A missing id, a type 0 profile from CreateProfile, or any
        /// out-of-range type gives false. For example, with types [1,2,3,0] and the fourth profile
        /// active, it returns false.
        /// </summary>
        private bool ChenckProfileType(){
            bool check = true;
            int CurrentProfileIndex = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
            if (CurrentProfileIndex < 0){
                check = false;
            }else {
                int type = profileType_list[CurrentProfileIndex];
                if (type <= 0 || type > 3){
                    check = false;
                }
            }
            return check;
        }

        private void CalibrationTunning()
        {

        }

        private void Timer_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Asks the device for its MES_SN value; the reply comes back through OnMessage on the
        /// /kg836urjp/get_sn path. Called after each sync that processes without error.
        /// </summary>
        private void GetMES_SN()
        {
            if (!ChenckProfileType()){
                return;
            }
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject content = new JObject();
            Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/get_sn", Method = 1, Session = Device.Session, Content = content }, 1000);
        }

        /// <summary>
        /// Module name handed to the bind-key window as its deviceModule.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "KG836URJP";
        }

        public static void InitDeviceClient()
        {
        }

        /// <summary>
        /// Databases are shared through Splat by layout-aware name. The first client for a layout
        /// registers a lazy LiteDatabase on legion_user_kg836urjp.db, at a path CommonPath builds
        /// from the file name and the layout. Later clients for that layout reuse the same
        /// instance.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG836URJPExtra.GetLayoutAwareableName(Device));
            if (CurrentDatabase == null)
            {
                var db = Galbetor.Utility.CommonPath.GetFilePath("legion_user_kg836urjp.db", KG836URJPExtra.GetKG836URJPKeyboardLayout(Device).ToString());
                Logger.Trace("KG836URJP database file at: {0}", db);
                Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(db), KG836URJPExtra.GetLayoutAwareableName(Device));
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG836URJPExtra.GetLayoutAwareableName(Device));
            }
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// The Load helpers build submenus whose items run the given Command with the chosen
        /// KeyboardActionTable action; LoadMedia offers six media actions.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command),
            };
        }

        /// <summary>
        /// Seven mouse actions: three buttons, buttons 4 and 5, and up and down.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseLeft, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseRight, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseMiddle, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse4, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse5, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseDown, Command)
            };
        }
        /// <summary>
        /// Profile submenu: the three direct profile actions plus the cycle action.
        /// </summary>
        protected ObservableCollection<Control> LoadProfile(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile1, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile2, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile3, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ProfileCycle, Command),
            };
        }

        /// <summary>
        /// IME on and off actions, placed under the literal label IME.
        /// </summary>
        protected ObservableCollection<Control> LoadImeOnOff(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOn, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOff, Command),
            };
        }

        /// <summary>
        /// Exposes profileCountMax, which is 0x0FFFFFFF (268435455) unless the firmware check in
        /// OnDeviceConnected lowered it to 1.
        /// </summary>
        public override int ProfileCountLimitation
        {
            get
            {
                return profileCountMax;
            }
        }

        /// <summary>
        /// Handles the sync reply. Content.profiles holds two base64 entries: index 0 is the
        /// default profile and index 1 the device's current data. Only the first 1408 bytes of the
        /// default are kept, and they are also handed to Protocol.Profile.pDefaultData.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response){
            var profiles = ((JObject)response.Content);
            var default_jp = profiles["profiles"][0]["profile"];
            var profile_data = profiles["profiles"][1]["profile"];
            byte[] DefaultProfile_us = Convert.FromBase64String(default_jp.ToString());
            DefaultProfileData = DefaultProfile_us.Take(1408).ToArray();
            Protocol.Profile.pDefaultData = DefaultProfileData;
            byte[] Profile_us = Convert.FromBase64String(profile_data.ToString());
            // The byte at offset 396 of the device data is matched against stored profile types to
            // find which stored profile is active.
            byte NowProfile = Profile_us[396];
            profileid_list.Clear();
            ProfileRaw CurrentProfileData = null;
            // With a known active profile, the lists are filled from the database and the type
            // found at offset 396 picks the active profile; an unknown type falls back to position
            // 0. For example, types [1,2,3] and a byte value of 2 select position 1.
            if (CurrentConfiguration.ActivedProfile != null){
                foreach (var pro in ProfilesCollection.FindAll()){
                    profileid_list.Add(pro.Id);
                    profileType_list.Add(pro.ProfileType);
                }
                int CurrentProfileIndex = profileType_list.IndexOf(NowProfile);
                if (CurrentProfileIndex < 0)
                {
                    CurrentProfileIndex = 0;
                }
                // If FindById returns null here, reading its Id throws, and OnMessage turns that
                // into an OnDeviceRemove message.
                CurrentProfileData = ProfilesCollection.FindById(profileid_list[CurrentProfileIndex]);
                CurrentConfiguration.ActivedProfile = CurrentProfileData.Id;
                CurrentConfiguration.Updata();
            }
            // Reached when the configuration had no active profile: a type 1 profile holding the
            // device's own data is stored and made active. Otherwise, if the active profile passes
            // ChenckProfileType, its stored packet is pushed to the device unless the two already
            // match.
            if (CurrentProfileData == null)
            {
                Logger.Error("KG836URJP database is broken");
                CurrentProfileData = new ProfileRaw { ProfileName = Internationalization.FindString("Legion.Profile") + " 1", ProfileType = 1, ProfileRawPacket = Profile_us };
                ProfilesCollection.Insert(CurrentProfileData);
                CurrentConfiguration.ActivedProfile = CurrentProfileData.Id;
                CurrentConfiguration.Updata();
            }
            else if (ChenckProfileType())
            {   
                // FW 同步
                SynProfileData(CurrentProfileData.ProfileRawPacket, Profile_us);
            }
            IRoutableDeviceProfile CurrentProfile = null;
            // Make sure we have three profile
            int Count = ProfilesCollection.Count();
            // Tops the database up to three profiles, numbering names and types after the existing
            // count. With 1 stored profile, the loop adds types 2 and 3, both built from
            // DefaultProfileData.
            for (int i = 0; i < 3 - Count; i++)
            {
                CurrentProfileData = new ProfileRaw { ProfileName = Internationalization.FindString("Legion.Profile") + " " + (Count + i + 1).ToString(), ProfileType = Count + i + 1, ProfileRawPacket = DefaultProfileData };
                ProfilesCollection.Insert(CurrentProfileData);
                CurrentConfiguration.Updata();
            }
            // Add to list
            profileid_list.Clear();
            // Both lists are rebuilt in FindAll order, the same order used to add items to
            // DeviceViewModel.Profiles, so a list position also indexes Profiles in the
            // profile_index event.
            profileType_list.Clear();
            foreach (var pro in ProfilesCollection.FindAll())
            {
                ProfilesCollection.EnableOpeartion(pro);
                var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(pro, this, Device), pro.ProfileName, pro.ProfileType, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);
                profileid_list.Add(pro.Id);
                profileType_list.Add(pro.ProfileType);
                if (pro.Id == CurrentConfiguration.ActivedProfile)
                    CurrentProfile = item;
                // Additions to DeviceViewModel.Profiles are queued on RxApp.MainThreadScheduler
                // rather than made on the calling thread.
                Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                {
                    DeviceViewModel.Profiles.Add(item);
                });
            }
            int checkValue = 0;
            foreach(var x in profileType_list){
                checkValue += x;
            }
            // The stored types must sum to 6, as with one profile each of types 1, 2 and 3; extra
            // type 0 profiles add nothing. Any other sum wipes everything through
            // RestoreToFactory. Then, on the task pool, the device is removed and loaded again two
            // seconds later.
            if (checkValue != 6){
                RestoreToFactory();
                Scheduler.Schedule(RxApp.TaskpoolScheduler, () =>
                {
                    MessageBus.Current.SendMessage(Device, "RemoveDeviceManually");
                    System.Threading.Thread.Sleep(2000);
                    MessageBus.Current.SendMessage(Device, "LoadDeviceManually" );
                });
            }else {
                // Otherwise the active profile is shown, and the game mode byte at offset 384 is
                // replayed as a key event: 0 sends "224", 1 sends "225", and other values send
                // nothing.
                SetCurrentProfile(CurrentProfile);
                int lightingCommand_Index = 384;
                // The length check keeps a short device packet from throwing at offset 384.
                if (Profile_us.Length > lightingCommand_Index){
                    string gamMode = Profile_us[lightingCommand_Index].ToString();
                    if (gamMode == "0"){
                        SyncGameMode("224");
                    }
                    else if (gamMode == "1")
                    {
                        SyncGameMode("225");
                    }
                }
                
            }
        }

        // 同步FW data (分割為rowdata和fwdata兩部分) row_data從內存讀取, fw_data從FW讀取
        private void SynProfileData(byte[] row_data, byte[] fw_data){
            // Called with fw_data from ProcessProfile, or with null from
            // WriteCurrentProfileToDevice to force a write. For the comparison, 0xFF is first
            // turned into 0x28 in bytes 704..1087 of the stored packet. SequenceEqual then
            // requires fw_data to be exactly those 1408 bytes, and on a match nothing is sent.
            if (fw_data != null)
            {
                byte[] compareData = new byte[1408];
                Array.Copy(row_data, 0, compareData, 0, compareData.Length);
                for (int i = 704; i < 1088; i++)
                {
                    if (compareData[i] == 0xFF)
                        compareData[i] = 0x28;
                }
                if (compareData.SequenceEqual(fw_data)){
                    return;
                }
            }
            // The 1408-byte packet is split in two. Bytes 0..703 and 1088..1407 are joined into a
            // 1024-byte block (704 + 320), and the middle bytes 704..1087 form a separate 384-byte
            // block.
            int totalSize = 1408;
            byte[] profileData = new byte[totalSize];
            Array.Copy(row_data, 0, profileData, 0, totalSize);
            const int pro1024Size = 1024;
            byte[] profile1024 = new byte[pro1024Size];
            const int bba104Size = 0x2C0; //704
            Array.Copy(profileData, 0, profile1024, 0, bba104Size); 
            const int pro384Size = 384;
            byte[] profile384 = new byte[pro384Size];
            Array.Copy(profileData, bba104Size, profile384, 0, pro384Size); // 704 -> 704+384
            const int pro320Size = 320;
            byte[] profile320 = new byte[pro320Size];
            Array.Copy(profileData, bba104Size + pro384Size, profile320, 0, pro320Size);
            Array.Copy(profile320, 0, profile1024, bba104Size, pro320Size); // 704 -> 704+320         
            // 1. Send block profile write
            var content = new JObject(new JProperty("profile_packet", profile1024));
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            // The 1024-byte block goes to send_profile first, then the 384-byte block is sent
            // through write_data.
            Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/send_profile", Session = Device.Session, Content = content }, 50);
            content = new JObject(new JProperty("data", profile384));
            Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/write_data", Method = 1, Session = Device.Session, Content = content }, 100);
        }

        // 在ActivedProfile 載入FW的內容時重指派
        private void SetCurrentProfile(IRoutableDeviceProfile p)
        {
            // Both setters queue on the main thread scheduler and call ProfileLoadded after the
            // view model update. This one calls DeviceViewModel.SetCurrentProfile, while
            // SetCurrentProfileView calls DeviceViewModel.SetCurrentProfileView instead.
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                DeviceViewModel.SetCurrentProfile(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        // 在Service更新Profile時使用, 
        private void SetCurrentProfileView(IRoutableDeviceProfile p)
        {
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                DeviceViewModel.SetCurrentProfileView(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Dispatches device service messages by path; unknown paths are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response){
            string path = response.Path;
            switch (path)
            {
                case "/kg836urjp/sync":
                    {
                        // A failure anywhere in processing the sync reply or requesting MES_SN is
                        // reported for the session through OnDeviceRemove instead of being thrown
                        // further.
                        try{
                            ProcessProfile(response);
                            GetMES_SN();
                        } catch (Exception){
                            MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                        }
                        break;
                    }
                case "/kg836urjp/event/key":
                    var content_key = (response.Content as JObject);
                    // The key packet is a ushort event type followed by 31 ushort key ids; zero
                    // ids are empty slots and are skipped.
                    var key_packet = Convert.FromBase64String(((object)(content_key["key_packet"])).ToString());
                    BinaryReader reader_key = new BinaryReader(new MemoryStream(key_packet));
                    // Read only to move past it.
                    reader_key.ReadUInt16(); // event_type
                    // Capacity of esc keys , each key value size is ushort
                    const int argSize = 32;
                    var keyValue = new HashSet<ushort>();
                    for (int i = 0; i < (argSize - 1); i++)
                    {
                        var keyID = reader_key.ReadUInt16();
                        if (keyID != 0x0000)
                            keyValue.Add(keyID);
                    }
                    // 1. 剩下的鍵 RawKeyboardKeys \ RawKeyboardKeysHolding(CurrentKeyQueue) = 被按下的鍵
                    var pressed = new HashSet<ushort>(keyValue);
                    // Diffing against the previous snapshot turns the full list of held keys into
                    // edges. For example, holding {0x04, 0x05} before and {0x05, 0x06} now gives
                    // pressed {0x06} and released {0x04}.
                    pressed.ExceptWith(CurrentKeyQueue);
                    KeyPressed(pressed);

                    // 2. 被按住的 RawKeyboardKeysHolding(CurrentKeyQueue) \ RawKeyboardKeys = 被放開的鍵
                    var released = new HashSet<ushort>(CurrentKeyQueue);
                    released.ExceptWith(keyValue);
                    KeyReleased(released);

                    // 3. save the current pressd keys
                    CurrentKeyQueue = keyValue;
                    break;
                case "/kg836urjp/event/light":
                    byte[] light_packet_current = Convert.FromBase64String(((object)((JObject)response.Content)["lighteffect_packet"]).ToString());
                    BinaryReader reader_light = new BinaryReader(new MemoryStream(light_packet_current));
                    BinaryReader reader_light_current = new BinaryReader(new MemoryStream(light_packet_current));
                    // The light packet is parsed with the device's lighting matrix, and the effect
                    // it reports is shown in the profile view.
                    Lighting light = new Lighting(reader_light, KG836URJPExtra.GetDeviceMatrixOfLighting(Device), Device);
                    int EffectCurrent = light.GetEffect();
                    // Set to 1 so the next WriteLightingPacket message is consumed by its listener
                    // instead of being sent to the device.
                    isLight_Change_Syc = 1;
                    Color color = light.GetColor(EffectCurrent, true);
                    light.SetPrimaryColor(EffectCurrent, color, light.UsbBackLight);
                    ProfileView.SetLightingEffect(EffectCurrent);
                    break;
                case "/kg836urjp/event/profile_index":
                    // 切換Profile
                    var content_profile = (response.Content as JObject);
                    // The event is ignored while the active profile is unknown. current_index is a
                    // profile type, not a list position, so it is mapped through profileType_list.
                    // The view switches only when the mapped position differs from the active one.
                    var activeProfileIndex = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
                    if (activeProfileIndex < 0){
                        break;
                    }
                    int CurrentProfileIndex_ = Convert.ToInt16(((object)(content_profile["current_index"])).ToString());
                    CurrentProfileIndex_ = profileType_list.IndexOf(CurrentProfileIndex_);
                    if (CurrentProfileIndex_ < 0 ){
                        break;
                    }
                    // Records the mapped list position.
                    profileIndex = (int)CurrentProfileIndex_;
                    if (activeProfileIndex != CurrentProfileIndex_)
                        SetCurrentProfileView(DeviceViewModel.Profiles[CurrentProfileIndex_]);
                    break;
                case "/kg836urjp/event/gamemode":
                    // 切換遊戲模式状态同步
                    var content_gamemode = (response.Content as JObject);
                    // current_gamemode goes straight to SyncGameMode, which reads it as
                    // hexadecimal.
                    var CurrentGameMode = ((object)(content_gamemode["current_gamemode"])).ToString();
                    SyncGameMode(CurrentGameMode);
                    break;
                case "/kg836urjp/get_sn":
                    var content_sn = (response.Content as JObject);
                    // Re-encoded to the base64 text that is stored in the ini file.
                    var sn_bytes = Convert.FromBase64String(((object)(content_sn["sn_packet"])).ToString());
                    var sn_bytes_str = Convert.ToBase64String(sn_bytes);
                    StringBuilder sb = new StringBuilder(255);
                    string iniName = "setting.ini";
                    var outPath = Galbetor.Utility.CommonPath.GetFilePath(iniName, null);
                    // setting.ini is copied from the application base directory when the path from
                    // CommonPath does not have it yet.
                    if (!File.Exists(outPath))
                    {
                        FileInfo fi = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + iniName);
                        fi.CopyTo(outPath, true);
                        var tp = Galbetor.Utility.CommonPath.GetFilePath(iniName);
                    }
                    // When the first byte is 0xFF or 0x00, the value saved under MES_SN in the
                    // KG836URJP section of setting.ini, if any, is decoded and written back to the
                    // device. Otherwise the device's value replaces the saved one.
                    if (sn_bytes[0] == 0xFF || sn_bytes[0] == 0x00)
                    {
                        // sb receives at most 255 characters, and a missing key yields the empty
                        // default, so nothing is written in that case.
                        GetPrivateProfileString("KG836URJP", "MES_SN", "", sb, 255, outPath);
                        var sn_str = sb.ToString();
                        if (!String.IsNullOrEmpty(sn_str)){
                            var sn_ = Convert.FromBase64String(sn_str);
                            SetMES_SN(sn_);
                        }
                    }else{
                        WritePrivateProfileString("KG836URJP", "MES_SN", sn_bytes_str, outPath);
                    }
                    break;
                default: break;
            }
        }
        /// <summary>
        /// Builds a 64-byte write_data command: nine fixed header bytes, byte 9 left zero, and the
        /// MES_SN bytes from offset 10 onward, which leaves room for 54 bytes.
        /// </summary>
        private void SetMES_SN(byte[] bytes){
            if (!ChenckProfileType()){
                return;
            }
            byte[] bArr = new byte[64];
            bArr[0] = 0x04;
            bArr[1] = 0x1A;
            bArr[2] = 0x00;
            bArr[3] = 0x00;
            bArr[4] = 0x00;
            bArr[5] = 0x00;
            bArr[6] = 0x00;
            bArr[7] = 0x00;
            bArr[8] = 0x00;
            for (int i = 0; i < bytes.Length; i++)
            {
                bArr[i + 10] = bytes[i];
            }
            var CmdSendStr = Convert.ToBase64String(bArr);            
            var content = new JObject(new JProperty("data", CmdSendStr));
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/write_data", Method = 1, Session = Device.Session, Content = content }, 1000);
        }

        // 根據 Fn_mode 同步gamemode
        private void SyncGameMode(string key_packet)
        {
            // Sends a pressed event for two codes: 0x010C, and key_packet parsed as hexadecimal,
            // so "224" becomes 0x0224.
            var cv = new HashSet<ushort>
            {
                Convert.ToUInt16("010C", 16),
                Convert.ToUInt16(key_packet, 16),
            };
            KeyPressed(cv);
        }
        
        private void KeyReleased(HashSet<ushort> released)
        {
            // Both key helpers tag the key set with the currently selected profile before posting
            // it on the bus.
            Bus.SendMessage(new ValueTuple<IRoutableDeviceProfile, HashSet<ushort>>(DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        private void KeyPressed(HashSet<ushort> pressed)
        {
            Bus.SendMessage(new ValueTuple<IRoutableDeviceProfile, HashSet<ushort>>(DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        // Profile is device data , not act for UI reflection
        public override void OnDeviceConnected()
        {
            // Opens the HID path with read access only to query its attributes; the handle is
            // released before any profile work.
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject(new JProperty("profileId", -1));
            Boolean b = false;

            // Asks for overlapped read access with shared read and write, opening only an existing
            // path. A failed open skips the version check and leaves b false.
            SafeFileHandle h_device = CreateFile(Device.DevicePath, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, 0);
            if (h_device != null && !h_device.IsInvalid)
            {
                MyHid hid = new MyHid();
                hid.DeviceAttributes.Size = Marshal.SizeOf(hid.DeviceAttributes);
                //取得設備相關資訊。
                MyHid.HidD_GetAttributes(h_device, ref hid.DeviceAttributes);

                // VersionNumber is printed as eight hex digits, leading zeros are trimmed, and the
                // rest is parsed as a decimal number. For example, 0x0016 gives "16", which is
                // below 17, so b becomes true and profileCountMax becomes 1.
                String FirmwareVersion = hid.DeviceAttributes.VersionNumber.ToString("x8").TrimStart(new Char[] { '0' });
                h_device.Dispose();
                h_device.Close();
                if (Convert.ToInt32(FirmwareVersion) < 17){
                    b = true;
                    profileCountMax = 1;
                }           
            }

            // For a device path containing vid_056e&pid_10be, or after the version check above,
            // profiles come from the embedded default and the database with no sync. Every other
            // device asks the service for /kg836urjp/sync and continues in ProcessProfile.
            if (Device.DevicePath.Contains("vid_056e&pid_10be") |b)
            {
                // US profile is default
                byte[] DefaultProfile = Convert.FromBase64String("EgEFKikAHgAfACAAIQAiACMAJAAlACYAJwAtAC4AiQAqAEYA/////////////wAAAAAAAAAAAAAAAAAAAAAAABICBSorABQAGgAIABUAFwAcABgADAASABMALwAwAP////9MAP////////////8AAAAAAAAAAAAAAAAAAAAAAAASAwUqOQAEABYABwAJAAoACwANAA4ADwAzADQAMgAoAP//SwD/////////////AAAAAAAAAAAAAAAAAAAAAAAAEgQFKuEI//8dABsABgAZAAUAEQAQADYANwA4AIcA5QhSAE4A/////////////wAAAAAAAAAAAAAAAAAAAAAAABIFBSrgCOMI4gj///////8sAP////81AOYI/AzkCFAAUQBPAP////////////8AAAAAAAAAAAAAAAAAAAAAAAAUAQIJAQAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP//AAD/AP8AAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAFQABAAAAAAAAAAABAQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAABwBBDz///////////////////////////////////////////////////////////////////////////////8cAgQ8////////////////////////////////////////////////////////////////////////////////HAMEPP///////////////////////////////////////////////////////////////////////////////xwEBDz///////////////////////////////////////////////////////////////////////////////8ZAQMqCgoKCgoKCgoKCgoKCgoKCigoKCgoCgoKCgoKCgoKCgoKCigoCigoKCgoAAAAAAAAAAAAAAAAAAAAAAAAGQIDKgoKCgoKCgoKCgoKCgoKKAooKCgoKAooCgoKCgoKCgoKCgoKCgooKCgoKAAAAAAAAAAAAAAAAAAAAAAAABkDAyoKCgooKCgKKCgKCgoKCgoKKCgoKCgKCgoKCgoKCgoKCgoKCgoKKCgoKCgAAAAAAAAAAAAAAAAAAAAAAAAaAQMqCgoKCgoKCgoKCgoKCgoKCigoKCgoCgoKCgoKCgoKCgoKCigoCigoKCgoAAAAAAAAAAAAAAAAAAAAAAAAGgIDKgoKCgoKCgoKCgoKCgoKKAooKCgoKAooCgoKCgoKCgoKCgoKCgooKCgoKAAAAAAAAAAAAAAAAAAAAAAAABoDAyoKCgooKCgKKCgKCgoKCgoKKCgoKCj///////////////////////////8AAAAAAAAAAAAAAAAAAAAAAAAfAQUqNQA6ADsAPAA9AD4APwBAAEEAQgBDAEQARQBHAEgASQD//1MAVABVAFYAAAAAAAAAAAAAAAAAAAAAAAAAHwIFKisAFAAaAAgAFQAXABwAGAAMABIAEwAvADAAMQBMAEwA//9fAGAAYQBXAAAAAAAAAAAAAAAAAAAAAAAAAB8DBSo5AAQAFgAHAAkACgALAA0ADgAPADMANAAyACgA//9LAP//XABdAF4A//8AAAAAAAAAAAAAAAAAAAAAAAAfBAUq4Qj//x0AGwAGABkABQARABAANgA3ADgAhwDlCEsATgD//1kAWgBbAFgAAAAAAAAAAAAAAAAAAAAAAAAAHwUFKuAI4wjiCP///////wEM/////zUA5gj8DOQISgBOAE0A//9iAP//YwD//wAAAAAAAAAAAAAAAAAAAAAAAA==");
                // Only the first 1408 bytes serve as DefaultProfileData, but a new first profile
                // stores the full decoded array.
                DefaultProfileData = DefaultProfile.Take(1408).ToArray();
                Protocol.Profile.pDefaultData = DefaultProfileData;
                // A first profile is created when the configuration has no active profile or
                // points to one no longer in the database.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {
                    // No default => Create new default
                    var profile = new ProfileRaw { ProfileName = Internationalization.FindString("Legion.Profile") + " 1", ProfileRawPacket = DefaultProfile };
                    ProfilesCollection.Insert(profile);
                    CurrentConfiguration.ActivedProfile = profile.Id;
                    CurrentConfiguration.Updata();
                }
                IRoutableDeviceProfile CurrentProfile = null;
                profileid_list.Clear();
                // Each stored profile becomes a DeviceProfileItemViewModel appended on the main
                // thread. The item whose id matches the active one is remembered for the final
                // queued step below.
                foreach (var pro in ProfilesCollection.FindAll())
                {
                    ProfilesCollection.EnableOpeartion(pro);
                    // The flag from the version check is passed into each ProfileViewModel here,
                    // unlike in ProcessProfile.
                    var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(pro, this, Device, b), pro.ProfileName, pro.ProfileType, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);
                    if (pro.Id == CurrentConfiguration.ActivedProfile)
                        CurrentProfile = item;
                    profileid_list.Add(pro.Id);
                    profileType_list.Add(pro.ProfileType);
                    Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                    {
                        DeviceViewModel.Profiles.Add(item);
                    });
                }
                // Scheduled after every Profiles addition above; CurrentProfile stays null if no
                // stored id matched.
                Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded();
                });
            }
            else
            {
                // The content asks for profileId -1, and OnMessage handles the answer under
                // /kg836urjp/sync.
                Client.SendMessageWithoutStatus(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/sync", Method = 0, Session = Device.Session, Content = content });
            }
        }

        /// <summary>
        /// Disposables holds the constructor's bus subscriptions, so no bus message reaches this
        /// client after disposal. The per-device ActiveDeviceButtonAction registrations are removed
        /// by device path.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state in this order: profiles, configuration, macros, then the colour
        /// database file. It then tells the device to restore factory settings.
        /// </summary>
        public override void RestoreToFactory()
        {
            // Delete all Profile from database
            ProfilesCollection.DeleteMany(_ => true);
            // Delete configuration from database
            CurrentConfiguration.Delete();
            // Delete the macro setting
            CurrentMacroManager.Restory();
            // Delete the Color setting file
            String fileName = Galbetor.Utility.CommonPath.GetFilePath("legion_user_KG836URJP_color.db");
            // The colour database path is built without a layout argument, unlike the profile
            // database.
            File.Delete(fileName);
            // Call device Hardware restore to factory
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject();
            Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/restore_factory", Method = 1, Session = Device.Session, Content = content }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri(@"\Module\KG836URJP\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the per-key context menu. Commands that choose an action post to strSend, which
        /// becomes ChangeKeyAction_Fn on the Fn layer and ChangeKeyAction otherwise, and the
        /// constructor then forwards it with the selected profile. The Trigger command posts
        /// ChangeKeyTrigger instead.
        /// </summary>
        public ObservableCollection<Control> GenerateKeyActionContextMenu_Fn(IDeviceButtonAction deviceButtonAction, string layoutType)
        {
            var strSend = "ChangeKeyAction";
            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                strSend += "_" + layoutType;
            }
            // Command takes the chosen action from a menu item, while the Command2-style commands
            // below take only the button and send a fixed action.
            var Command = ReactiveCommand.Create<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit>((ValueTuple<IDeviceButtonAction, IBareButtonAction> param) =>
            {
                Bus.SendMessage(param, strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var Command2 = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                // Restore to default sends the button's DefaultAction back.
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, param.DefaultAction), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Special Action
            var Command2_Disable = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                // The Disable, lighting, lighting switch, Change, NoChange, two fixed key matrix,
                // game mode and Fn commands each follow this pattern with their own
                // KeyboardActionTable value.
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.Disable), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var Command2_Lighting = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.LightingNoOff), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var Command2_LightingSwitch = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.LightingSwitch), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var ChangeButton = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.Change), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var NoChangeButton = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.NoChange), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var getmatrixButton1 = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.GetKeyMatrixAction(new byte[] { 0x88, 0x00 })), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var getmatrixButton2 = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.GetKeyMatrixAction(new byte[] { 0x65, 0x00 })), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var Command2_GameModeNoOff = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.GameModeNoOff), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var Command2_Fn = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
            {
                Bus.SendMessage(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, KeyboardActionTable.Fn), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var Command2_BindKey = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) => {
                // The bind dialog is modal. Its chosen action is sent only when the dialog returns
                // true, an action was chosen, and its name differs from the current action's name.
                var win = new BindKeyWindow_Menu(Disposables, layoutType)
                {
                    Owner = global::System.Windows.Application.Current.MainWindow,
                };
                win.deviceModule = SupportedDeviceModule();
                win.ShowDialog();
                if (win.DialogResult == true && win.mKBAction != null && win.TextKeyName.Text != param.CurrentAction.Name)
                {
                    Bus.SendMessage<ValueTuple<IDeviceButtonAction, IBareButtonAction>>(new ValueTuple<IDeviceButtonAction, IBareButtonAction>(param, win.mKBAction), strSend);
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            /* Trigger設定 */
            var Command2_Trigger = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) => {
                // Gathers the active profile's stored values for this key through its matrix
                // index: reset point, first trigger point and action key, plus the profile-wide
                // trigger and reset points.
                Galbetor.Module.KG836URJP.Protocol.Profile CurrentProfile = ActivedProfile();
                int matrixIndex = US71LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.DefaultAction);
                string temp_reset_point = CurrentProfile.GetPointData(CurrentProfile.Action_ResetPoint_All[matrixIndex]);
                string temp_trigger_point1 = CurrentProfile.GetPointData(CurrentProfile.Action_TriggerPoint1_All[matrixIndex]);
                byte[] actionKey = CurrentProfile.GetActionKey_Curr(matrixIndex);
                byte[] set2KeyCurr = null;
                byte[] currentActionSet = KeyboardActionTable.GetKeyMatrixRaw(param.CurrentAction);
                String current_tp1 = CurrentProfile.GetPointData(CurrentProfile.TriggerPoint1);
                String current_reset = CurrentProfile.GetPointData(CurrentProfile.ResetPoint);
                // When no action key is stored and the current action's second raw byte is 0x0e,
                // the two-key set for its first byte is also passed to the dialog.
                if (actionKey == null && currentActionSet[1] == 0x0e)
                {
                    set2KeyCurr = CurrentProfile.GetKeySet_Two(currentActionSet[0]);
                }
                var win = new TriggerPointWindow(Disposables, param, temp_trigger_point1, temp_reset_point, actionKey, current_tp1, current_reset, set2KeyCurr, Device.ModelName)
                {
                    Owner = Application.Current.MainWindow
                };
                win.ShowDialog();
                if (win.DialogResult == true)
                {
                    byte[] result = win.rb_KeyStr1;
                    byte[] result2 = win.rb_KeyStr2;
                    byte[] result3 = win.rb_KeyStr3;
                    byte[] result4 = win.rb_KeyEnd1;
                    byte[] result5 = win.rb_KeyEnd2;
                    byte[] result6 = win.rb_KeyEnd3;
                    bool result2_Change = win.r_Key2_Change;
                    string trigger1 = win.r_TriggerPoint1;
                    bool trigger1_Change = win.r_Trigger_Change;
                    string reset = win.r_ResetPoint;
                    bool reset_Change = win.r_ResetPoint_Change;
                    // Six arrays, the key-2 flag, and the trigger and reset points with their
                    // change flags go into a nested tuple, because ValueTuple holds seven items
                    // before Rest.
                    Bus.SendMessage<ValueTuple<IDeviceButtonAction, int, byte[], byte[], byte[], byte[], byte[], ValueTuple<byte[], bool, string, bool, string, bool>>>(new ValueTuple<IDeviceButtonAction, int, byte[], byte[], byte[], byte[], byte[], ValueTuple<byte[], bool, string, bool, string, bool>>(param, matrixIndex, result, result2, result3, result4, result5, new ValueTuple<byte[], bool, string, bool, string, bool>(result6, result2_Change, trigger1, trigger1_Change, reset, reset_Change)), "ChangeKeyTrigger");
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Menu order matters for the Fn removals below: Rapid Trigger, Profile, Media, Bind
            // Key, Mouse, Game Mode, Fn key, IME, two lighting entries, Disable, Restore to
            // default.
            var optionsMenu = new ObservableCollection<Control>
            {
                MenuUtility.Create_RapidTrigger(
                    Internationalization.FindString("sytemex.Keyboard.RapidTrigger"),
                    deviceButtonAction,
                    deviceButtonAction.CurrentAction.Name,
                    KeyLayoutButtonView_KB.GetKeyRT_Count(),
                    Command2_Trigger
                ),
                MenuUtility.CreateSubmenu(Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(deviceButtonAction, Command)),
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, Command)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, Command2_BindKey),
                
                MenuUtility.CreateSubmenu(Internationalization.FindString("sytemex.Keyboard.Mouse"), LoadMouse(deviceButtonAction, Command)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, Command2_GameModeNoOff),
               
               MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.FnKey"), deviceButtonAction, Command2_Fn),
                MenuUtility.CreateSubmenu("IME",  LoadImeOnOff(deviceButtonAction, Command)),
                /* 燈光設定 */
                MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingNoOff"), deviceButtonAction, Command2_Lighting),
                MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingSwitch"), deviceButtonAction, Command2_LightingSwitch),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, Command2_Disable),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, Command2),

            };
            // On the Fn layer two entries are dropped. RemoveAt(0) removes Rapid Trigger and
            // shifts the list, so RemoveAt(5) then removes the Fn key entry, not Game Mode.
            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                optionsMenu.RemoveAt(0);
                optionsMenu.RemoveAt(5);
            }

            return optionsMenu;
        }

        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            // Returns an empty menu for every button.
            return new ObservableCollection<Control>();
        }

        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            // Only ProfileViewModel details are renamed and saved; other details are ignored.
            var profile = current.Detail as ProfileViewModel;
            if (profile != null)
            {
                profile.ProfileRaw.ProfileName = name;
                profile.ProfileRaw.Updata();
            }
        }
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // New profiles start from DefaultProfileData with type 0, so ChenckProfileType rejects
            // device writes while one is active until ChangeProfile assigns a type from 1 to 3.
            var raw = new ProfileRaw { ProfileName = name, ProfileType = 0, ProfileRawPacket = DefaultProfileData };
            ProfilesCollection.EnableOpeartion(raw);
            raw.Upsert();
            // The item is returned but not added to DeviceViewModel.Profiles here; only its id and
            // type are appended to the parallel lists.
            var profile = new DeviceProfileItemViewModel(this, new ProfileViewModel(raw, this, Device), name, 0, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);
            profileid_list.Add(raw.Id);
            profileType_list.Add(raw.ProfileType);
            return profile;
        }
        
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            var data = profile.Detail as ProfileViewModel;
            if (data != null)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                // The active profile is saved before the type check, so a type 0 profile becomes
                // active locally but sends nothing. Types 1..3 set the device's current index to
                // the type and then force a full write of the stored packet.
                CurrentConfiguration.ActivedProfile = data.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                var type = profile.ProfileType;
                if (type <= 0 || type > 3){
                    return;
                }
                var content = new JObject(new JProperty("current_profile_index", type));
                Client.SendMessage(new PrimitiveMessage() { Schema = "pipe-1.0", Path = "/kg836urjp/set_current_profile_index", Method = 1, Session = Device.Session, Content = content }, 1000);
                SynProfileData(data.ProfileRaw.ProfileRawPacket, null);
            }
        }
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            var data = profile.Detail as ProfileViewModel;
            if (data != null)
            {
                // The same index is removed from both lists to keep them parallel.
                var index = profileid_list.IndexOf(data.ProfileRaw.Id);
                profileid_list.RemoveAt(index);
                profileType_list.RemoveAt(index);
                data.ProfileRaw.Delete();
            }
            // Deleting the selected profile makes the first other profile in
            // DeviceViewModel.Profiles current and writes it to the device.
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var available = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(available);
                WriteCurrentProfileToDevice(available);
            }
        }
        
        /// <summary>
        /// Assigns type num to change when given, otherwise to current, then saves it and updates
        /// profileType_list. Only the current branch writes to the device afterwards.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
            if (change != null)
            {
                var data = change.Detail as ProfileViewModel;
                if (data != null)
                {
                    data.ProfileRaw.ProfileType = num;
                    data.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(data.ProfileRaw.Id) >= 0){
                        profileType_list[profileid_list.IndexOf(data.ProfileRaw.Id)] = num;
                    }
                }
            }
            else if (current != null)
            {
                var data = current.Detail as ProfileViewModel;
                if (data != null)
                {
                    data.ProfileRaw.ProfileType = num;
                    data.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(data.ProfileRaw.Id) >= 0){
                        profileType_list[profileid_list.IndexOf(data.ProfileRaw.Id)] = num;
                    }
                }
                // Writing current again makes its new type the device's current index.
                WriteCurrentProfileToDevice(current);
            }
        }

        /// <summary>
        /// Scans all stored profiles for the active id and parses that packet into a
        /// Protocol.Profile; returns null when none matches.
        /// </summary>
        private Galbetor.Module.KG836URJP.Protocol.Profile ActivedProfile()
        {
            Galbetor.Module.KG836URJP.Protocol.Profile CurrentProfile = null;
            var profiles = ProfilesCollection.FindAll();
            foreach (var item in profiles)
            {
                if (item.Id == CurrentConfiguration.ActivedProfile)
                {
                    BinaryReader reader = new BinaryReader(new MemoryStream(item.ProfileRawPacket));
                    CurrentProfile = new Galbetor.Module.KG836URJP.Protocol.Profile(this, reader);
                }
            }
            return CurrentProfile;
        }
        
        /// <summary>
        /// Produces two uppercase hex digits per byte with no separator; for example, {0x0A, 0xFF}
        /// gives "0AFF".
        /// </summary>
        private string ByteArryToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data){
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so this skip counter is shared by every DeviceClient instance. Light events set
        /// it, and WriteLightingPacket listeners consume it.
        /// </summary>
        public static int isLight_Change_Syc = 0;
        

    }
}
