using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using LiteDB;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.MG646A.Protocol
{
    /// <summary>
    /// The 12-byte lighting block of a mouse profile, one light: [0] the effect, [1] its speed,
    /// [2..4] the colour, [5..7] the second colour, [8..11] reserved. The effect byte is the
    /// position in EffectOptions. The other mice of this family (MG622A, MG622AB, MG638, MG638A,
    /// MG647A) use this class; the channel only keys the colour history.
    /// </summary>
    public class Lighting
    {
        /// <summary>
        /// Off, static (one colour), breathing (two colours) and rainbow breathing; the last two
        /// have a speed.
        /// </summary>
        public static List<string> EffectOptions { get; } = new List<string>
        {
            Internationalization.FindString("Legion.Mouse.Lighting.Off"),
            Internationalization.FindString("Legion.Keyboard.Lighting.Static"),
            Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"),
            Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"),
        };

        private readonly byte[] LightParam;
        private readonly PrimitiveDevice Device;

        /// <summary>
        /// Reads exactly its 12 bytes from the profile (or the device's light event), so the
        /// reader stands on the bytes that follow.
        /// </summary>
        public Lighting(PrimitiveDevice device, BinaryReader reader, ProfileRaw profile)
        {
            Device = device;
            LightParam = reader.ReadBytes(12);
        }

        private string ColorHistoryDbPath => Utility.CommonPath.GetFilePath(string.Format("legion_user_{0}_color.db", Device.ModelName.ToLower()));

        public byte[] GetPacketRaw()
        {
            return LightParam;
        }

        public int GetEffect(int channel)
        {
            return LightParam[0];
        }

        public int GetEffect_Syc(int channel = 0)
        {
            return GetEffect(channel);
        }

        public int GetFrequency()
        {
            return LightParam[1];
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

        /// <summary>
        /// With init the colour is the block's; otherwise the one last chosen for this effect,
        /// else the block's.
        /// </summary>
        public Color GetColor(int channel, int effect, bool init)
        {
            var history = init ? null : FindHistory(channel, effect);
            return history?.CreateColor() ?? Color.FromRgb(LightParam[2], LightParam[3], LightParam[4]);
        }

        public Color GetColorAlt(int channel, int effect, bool init = true)
        {
            var history = init ? null : FindHistory(channel, effect);
            return history?.CreateAltColor() ?? Color.FromRgb(LightParam[5], LightParam[6], LightParam[7]);
        }

        public Color GetColor_Syc(int channel, int effect, bool init = true)
        {
            return GetColor(channel, effect, init);
        }

        /// <summary>
        /// Puts the effect, its speed and both colours in the block, keeps the colours as the
        /// effect's history and sends the block to the device (WriteLightingPacket).
        /// </summary>
        public void SetLightingEffect(int channel, int effect, Color c, Color c_alt, int speed)
        {
            LightParam[0] = (byte)effect;
            LightParam[1] = (byte)speed;
            LightParam[2] = c.R;
            LightParam[3] = c.G;
            LightParam[4] = c.B;
            LightParam[5] = c_alt.R;
            LightParam[6] = c_alt.G;
            LightParam[7] = c_alt.B;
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
