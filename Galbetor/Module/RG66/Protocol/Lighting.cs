using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using LiteDB;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.RG66.Protocol
{
    /// <summary>
    /// The receiver's 25-byte lighting block: for each of its two channels [0] the effect (its
    /// position in EffectOptions), [1..3] the colour, [4..6] the second colour; then, shared,
    /// [14] the speed, [15] random colour (0 or 1), [16] the mouse buttons it lights (bit 0 left,
    /// 1 right, 2 wheel, 3 side 1, 4 side 2), [17] the USB backlight (0 or 1), [18] the
    /// low-battery warning (PowerLow: bit 0 on, bit 1 set for a slot without a wireless mouse),
    /// [19..21] and [22..24] the two low-battery colours.
    /// </summary>
    public class Lighting
    {
        /// <summary>
        /// The mice's effects: off, static, breathing and rainbow breathing.
        /// </summary>
        public static List<string> EffectOptions => MG646A.Protocol.Lighting.EffectOptions;

        private readonly byte[] LightParam;
        private readonly PrimitiveDevice Device;

        public Lighting(PrimitiveDevice device, BinaryReader reader, ProfileRaw profile)
        {
            Device = device;
            LightParam = reader.ReadBytes(25);
        }

        private string ColorHistoryDbPath => Utility.CommonPath.GetFilePath("sytemex_user_rg66_color.db");

        public byte[] GetPacketRaw()
        {
            return LightParam;
        }

        public int GetEffect(int channel)
        {
            return LightParam[7 * channel];
        }

        public int GetFrequency()
        {
            return LightParam[14];
        }

        public bool IsRandomColor()
        {
            return LightParam[15] != 0;
        }

        public byte GetMouseButtons()
        {
            return LightParam[16];
        }

        public bool IsUsbBackLight()
        {
            return LightParam[17] != 0;
        }

        public byte GetPowerLow()
        {
            return LightParam[18];
        }

        /// <summary>
        /// The first (1) or second (2) low-battery colour.
        /// </summary>
        public Color GetLowBatteryColor(int index)
        {
            return ColorAt(16 + 3 * index);
        }

        public bool IsFrequencyEnable()
        {
            return GetEffect(0) == 2 || GetEffect(0) == 3;
        }

        public Visibility GetVisibility(int channel, int effect)
        {
            return effect == 1 || effect == 2 ? Visibility.Visible : Visibility.Collapsed;
        }

        public Visibility GetVisibilityAlt(int channel, int effect)
        {
            return effect == 2 ? Visibility.Visible : Visibility.Collapsed;
        }

        public Visibility GetRandomVisibility(int channel, int effect)
        {
            return GetVisibility(channel, effect);
        }

        /// <summary>
        /// The random-colour mark stands in the colour's place while random colour is on.
        /// </summary>
        public Visibility GetColorOffVisibility(int channel, int effect, bool random)
        {
            return random ? GetVisibility(channel, effect) : Visibility.Collapsed;
        }

        public Visibility GetSpMouseButtonVisibility(int channel, int effect)
        {
            return effect == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The colour last chosen for the effect on the channel, else the block's; with init the
        /// block's.
        /// </summary>
        public Color GetColor(int channel, int effect, bool init = false)
        {
            var history = init ? null : FindHistory(channel, effect);
            return history?.CreateColor() ?? ColorAt(7 * channel + 1);
        }

        public Color GetColorAlt(int channel, int effect, bool init = false)
        {
            var history = init ? null : FindHistory(channel, effect);
            return history?.CreateAltColor() ?? ColorAt(7 * channel + 4);
        }

        private Color ColorAt(int offset)
        {
            return Color.FromRgb(LightParam[offset], LightParam[offset + 1], LightParam[offset + 2]);
        }

        private void PutColor(int offset, Color c)
        {
            LightParam[offset] = c.R;
            LightParam[offset + 1] = c.G;
            LightParam[offset + 2] = c.B;
        }

        /// <summary>
        /// Puts the channel's effect and colours and the shared settings in the block, keeps the
        /// colours as the effect's history and sends the block to the receiver
        /// (WriteLightingPacket).
        /// </summary>
        public void SetLightingEffect(byte channel, int effect, Color c, Color c_alt, int speed, bool randomcolor, byte mousebtns, bool usbbacklight, byte powerlow, Color powerlow_c1, Color powerlow_c2)
        {
            LightParam[7 * channel] = (byte)effect;
            PutColor(7 * channel + 1, c);
            PutColor(7 * channel + 4, c_alt);
            LightParam[14] = (byte)speed;
            LightParam[15] = (byte)(randomcolor ? 1 : 0);
            LightParam[16] = mousebtns;
            LightParam[17] = (byte)(usbbacklight ? 1 : 0);
            LightParam[18] = powerlow;
            PutColor(19, powerlow_c1);
            PutColor(22, powerlow_c2);
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var collection = db.GetCollection<ColorHistory>();
                var history = collection.FindOne(x => x.Effect == effect && x.Channel == channel) ?? new ColorHistory { Effect = effect, Channel = channel };
                history.R = c.R;
                history.G = c.G;
                history.B = c.B;
                history.RAlt = c_alt.R;
                history.GAlt = c_alt.G;
                history.BAlt = c_alt.B;
                if (history.Id == null)
                    collection.Insert(history);
                else
                    collection.Update(history);
            }
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(Convert.ToBase64String(LightParam), "WriteLightingPacket");
        }

        private ColorHistory FindHistory(int channel, int effect)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                return db.GetCollection<ColorHistory>().FindOne(x => x.Effect == effect && x.Channel == channel);
            }
        }
    }
}
