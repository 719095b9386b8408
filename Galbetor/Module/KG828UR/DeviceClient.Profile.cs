/*
 * Keeps the device's stored profiles and the device itself in step when the user renames, creates,
 * selects or deletes a profile. Each profile is a ProfileRaw record in ProfilesCollection, reached
 * through the ProfileViewModel held in an item's Detail. Selecting a profile first saves its id as
 * the configuration's active profile, then sends its raw packet to the daemon as base64 on
 * "/kg828ur/send_profile". Deleting the selected profile moves the selection to another profile
 * and writes that one to the device.
 */
using LiteDB;
using Newtonsoft.Json.Linq;
using Galbetor.Database;
using Galbetor.Module.Interface;
using Galbetor.Service;
using Galbetor.UI.Macro;
using Galbetor.UI.Navigation;
using Splat;
using System;
using System.Linq;

namespace Galbetor.Module.KG828UR
{
    public partial class DeviceClient : IDeviceClient
    {

        #region Profile Management
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel profile)
            {
                profile.ProfileRaw.ProfileName = name;
                // Updata saves the new name. Items whose Detail is not a ProfileViewModel are left
                // unchanged.
                profile.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// A new profile starts from DefaultProfileData, the first 448 bytes of the device default
        /// taken at the last sync, or the built-in packet on the local-only path. The item is
        /// returned, not added to DeviceViewModel.Profiles.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var CurrentProfileRaw = new ProfileRaw { ProfileName = name, ProfileRawPacket = DefaultProfileData};
            // EnableOpeartion binds the new record to ProfilesCollection, so the Upsert that
            // follows has a collection to write to.
            BaseModel.EnableOpeartion(ProfilesCollection, CurrentProfileRaw);
            CurrentProfileRaw.Upsert();


            var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(CurrentProfileRaw, this, Device), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
            return item;
        }

        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profile2)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();

                // The active id is saved before the packet is sent, so the next sync compares the
                // device against this profile.
                CurrentConfiguration.ActivedProfile = profile2.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                var profile_packet_string = Convert.ToBase64String(profile2.ProfileRaw.ProfileRawPacket);


                JObject content = new JObject(new JProperty("profile_packet", profile_packet_string));


                // The timeout grows with the packet size, counted in whole 64-byte blocks. For
                // example, 448 bytes gives 448 / 64 × 220 = 1540. Integer division drops a partial
                // block, so 450 bytes also gives 1540.
                int time = (profile2.ProfileRaw.ProfileRawPacket.Length / 64)*220;


                var request = new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg828ur/send_profile",
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(request, time);
            }
        }

        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profile2)
            {
                profile2.ProfileRaw.Delete();
            }

            // Only the selected profile triggers a switch: the first other item in Profiles
            // becomes current and is written to the device.
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var candidate = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(candidate);
                WriteCurrentProfileToDevice(candidate);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {

        }
        #endregion Profile Management
    }
}
