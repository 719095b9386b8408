/*
 * Keeps one keyboard profile's 64-byte lighting block and turns effect, color, speed and per-key
 * choices into bytes of that block: byte 1 is the mode, 2 brightness, 3 speed, 16–18 the primary
 * RGB, 20–22 the secondary RGB, and 48 onward a per-key on/off bitmap. Effects are picked by their
 * position in the Effects table. The setters only change LightParam; the public entry points then
 * base64-encode the whole block and post it on the MessageBus registered for the device path. A
 * packet is not sent again if it matches the last one sent. Colors chosen per effect are stored in
 * a LiteDB file and read back by GetColor and GetColorAlt.
 */
using LiteDB;
using Galbetor.UI.KeyLayout;
using Galbetor.Utility;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction;
using Splat;
using ReactiveUI;
using System.Windows.Media;
using Legion.Haller;

namespace Galbetor.Module.KG828URJP.Protocol
{
    public class Lighting
    {
        /// <summary>
        /// Each entry holds an internal name, a localized label and an action that writes the
        /// effect into LightParam. The entry's list position is the effect number used by
        /// SetLightingEffect, GetEffect and the color-history records, so reordering entries
        /// changes what stored history means. Only the breathing entry passes the second color on.
        /// </summary>
        static List<(string, string, Action<Lighting, Color, Color>)> Effects { get; } = new List<(string, string, Action<Lighting, Color, Color>)>
        {
            ("surfing", Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (Lighting l, Color c, Color c_alt) => l.SetEffectSurfing(c)),
            ("drifting", Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (Lighting l, Color c, Color c_alt) => l.SetEffectDrifting(c)),
            ("breathing_rainbow", Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (Lighting l, Color c, Color c_alt) => l.SetEffectBreathingRainbow(c)),
            ("breathing", Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (Lighting l, Color c, Color c_alt) => l.SetEffectBreathing(c, c_alt)),
            ("static", Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (Lighting l, Color c, Color c_alt) => l.SetEffectStatic(c)),
            ("customize", Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (Lighting l, Color c, Color c_alt) => l.SetEffectCustomize(c)),
            ("fading_trace", Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"), (Lighting l, Color c, Color c_alt) => l.SetEffectFadingTrace(c)),
            ("laser", Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (Lighting l, Color c, Color c_alt) => l.SetEffectLaser(c)),
            ("off", Internationalization.FindString("Legion.Mouse.Lighting.Off"), (Lighting l, Color c, Color c_alt) => l.SetEffectOff()),
        };

        /// <summary>
        /// Holds the labels in the same order as Effects, so an index picked from this list is the
        /// same index SetLightingEffect uses.
        /// </summary>
        public static List<string> EffectOptions { get; } = new List<string>();

        /// <summary>
        /// Static field initializers run before this body, so Effects is already filled when it is
        /// copied.
        /// </summary>
        static Lighting()
        {
            foreach (var e in Effects)
            {
                var option = e.Item2;
                EffectOptions.Add(option);
            }
        }

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// True only when the mode byte maps to the customize entry, the one mode that uses the
        /// per-key bitmap.
        /// </summary>
        internal bool IsLayoutEnable()
        {
            if (GetEffect() == GetEffectByName("customize")) return true;
            return false;
        }


        /// <summary>
        /// The value indexes Effects directly, so a number outside 0–8 throws. The steps run in
        /// order: write the effect into LightParam, save both colors under this index, then send.
        /// For example, value 3 (breathing) writes both colors and mode 0x03 before the packet goes
        /// out.
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt)
        {
            Logger.Trace("lighting {0}", value);
            Effects[value].Item3.Invoke(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Changes only bytes 20–22 and the history for the given effect. The mode byte is left as
        /// is.
        /// </summary>
        internal void SetAuxColor(int effect, Color value)
        {
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;
            SaveHistoryAuxColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Same as SetAuxColor, but for the primary bytes 16–18 and the primary history fields.
        /// </summary>
        internal void SetPrimaryColor(int effect, Color value)
        {
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;
            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// The array Profile.GetRawPacket writes back to the device stream. Changes made here show
        /// up in the saved profile without any copying.
        /// </summary>
        public byte[] LightParam;

        /// <summary>
        /// DeviceOffset of each key is its bit index into the bitmap at byte 48.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;

        private readonly PrimitiveDevice Device;

        /// <summary>
        /// Starts as null. A non-null packet compares unequal to null, so the first write always
        /// goes out.
        /// </summary>
        protected string buffered_lighting_packet;
        /// <summary>
        /// Each history read or write opens and disposes its own LiteDatabase on this file.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG828URJP_color.db");
        /// <summary>
        /// Consumes the next 64 bytes of the reader, so Profile must call it with the stream
        /// already past the name and key matrix.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);
            Device = device;
            this.KeyMatrix = Matrix;
        }

        /// <summary>
        /// Linear search by internal name. An unknown name gives the default tuple, which IndexOf
        /// does not find, so the result is -1. For example, "static" gives 4.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var result = Effects.Where(e => e.Item1 == name).FirstOrDefault();
            return Effects.IndexOf(result);
        }

        /// <summary>
        /// Only the mode byte changes. The stored colors stay for the next effect.
        /// </summary>
        public void SetEffectOff()
        {
            LightParam[1] = 0x00;
        }

        /// <summary>
        /// Maps the device mode byte to a table index by name, so the result does not depend on the
        /// table order. For example, 0x03 gives "breathing", which is index 3. Modes 0x09 and 0x0A,
        /// written by the starlight setters, give -1.
        /// </summary>
        public int GetEffect()
        {
            switch (LightParam[1])
            {
                case 0x00:
                    return GetEffectByName("off");
                case 0x01:
                    return GetEffectByName("static");
                case 0x02:
                    return GetEffectByName("customize");
                case 0x03:
                    return GetEffectByName("breathing");
                case 0x04:
                    return GetEffectByName("breathing_rainbow");
                case 0x05:
                    return GetEffectByName("surfing");
                case 0x06:
                    return GetEffectByName("drifting");
                case 0x07:
                    return GetEffectByName("fading_trace");
                case 0x08:
                    return GetEffectByName("laser");
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Each check calls GetEffect again. Color is offered for static, fading trace, customize
        /// and breathing.
        /// </summary>
        public bool IsColorEnable()
        {
            if (GetEffect() == GetEffectByName("static")) return true;
            if (GetEffect() == GetEffectByName("fading_trace")) return true;
            if (GetEffect() == GetEffectByName("customize")) return true;
            if (GetEffect() == GetEffectByName("breathing")) return true;
            return false;
        }

        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// Speed applies to every animated mode. Static, customize and off return false.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            if (GetEffect() == GetEffectByName("laser"))
                return true;
            if (GetEffect() == GetEffectByName("drifting"))
                return true;
            if (GetEffect() == GetEffectByName("fading_trace"))
                return true;
            if (GetEffect() == GetEffectByName("breathing"))
                return true;
            if (GetEffect() == GetEffectByName("breathing_rainbow"))
                return true;
            if (GetEffect() == GetEffectByName("surfing"))
                return true;
            return false;
        }

        /// <summary>
        /// Unless init is set, a stored history record for the effect wins. If there is none, the
        /// color comes from the live primary bytes. If those bytes are all zero, a fixed fallback
        /// color is returned instead of black. With init set, the database is skipped and the raw
        /// bytes are returned with full alpha.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");

                    var color_history = col.FindOne(o => o.Effect == effect);

                    if (color_history != null)
                    {
                        return color_history.CreateColor();
                    }
                    else if (LightParam[16] == 0x00 && LightParam[17] == 0x00 && LightParam[18] == 0x00)
                    {
                        return Color.FromRgb(0xd7, 0x1b, 0x1a);
                    }
                    else
                    {
                        return Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                    }
                }
            }
            else
            {
                return new Color
                {
                    R = LightParam[16],
                    G = LightParam[17],
                    B = LightParam[18],
                    A = 255
                };
            }
        }

        /// <summary>
        /// History gives the stored second color. With no record the result is black, and with init
        /// set it comes from bytes 20–22.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");

                    var color_history = col.FindOne(o => o.Effect == effect);

                    if (color_history != null)
                    {
                        return color_history.CreateAltColor();
                    }
                    else
                    {
                        return Color.FromRgb(0x00, 0x00, 0x00);
                    }
                }
            }
            else
            {
                return new Color
                {
                    R = LightParam[20],
                    G = LightParam[21],
                    B = LightParam[22],
                    A = 255
                };
            }
        }

        internal int GetFrequency()
        {
            return LightParam[3];
        }

        /// <summary>
        /// Clamps the speed to the range 0–3 before writing, so 5 becomes 3 and -2 becomes 0. Speed
        /// is not saved to the color history.
        /// </summary>
        internal void SetFrequency(int value)
        {
            if(value < 0)
            {
                value = 0;
            }

            if (value > 3)
            {
                value = 3;
            }

            var ratio = (byte)(value);
            LightParam[3] = ratio;

            WriteLightingPacket(GetLigthingPacket());
        }

        public int GetBrightness()
        {
            return LightParam[2];
        }

        /// <summary>
        /// Steps brightness down and wraps from 0 back to 2, giving 2→1→0→2. A byte above 2, such
        /// as 5, keeps counting down first. No packet is sent here, so the caller must send the
        /// change.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            var level = LightParam[2];
            if (level > 0)
            {
                level--;
            }
            else
            {
                level = 2;
            }
            LightParam[2] = level;
        }

        /// <summary>
        /// Like the other effect setters, this writes the primary color and then the mode byte. It
        /// sends nothing; SetLightingEffect sends afterwards.
        /// </summary>
        public void SetEffectStatic(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x01;
        }

        /// <summary>
        /// Writes mode 0x02, the same byte as customize, so GetEffect reports this as customize. It
        /// is not in the Effects table.
        /// </summary>
        public void SetEffectSpiral()
        {
            SetColorfull();
            LightParam[1] = 0x02;
        }

        public void SetEffectLaser(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x08;
        }


        public void SetEffectSurfing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x05;
        }

        public void SetEffectDrifting(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x06;
        }

        public void SetEffectFadingTrace(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x07;
        }

        /// <summary>
        /// Shares mode 0x02 with SetEffectSpiral. In this mode IsLayoutEnable allows editing the
        /// per-key bitmap.
        /// </summary>
        public void SetEffectCustomize(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x02;
        }

        /// <summary>
        /// The only table effect that also writes the secondary color bytes 20–22.
        /// </summary>
        public void SetEffectBreathing(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;
            LightParam[1] = 0x03;
        }

        protected void SetDefaultPrimaryColor()
        {
            LightParam[16] = 0x25;
            LightParam[17] = 0x7e;
            LightParam[18] = 0xef;
        }
        protected void SetDefaultAuxColor()
        {
            LightParam[20] = 0xFF;
            LightParam[21] = 0xFF;
            LightParam[22] = 0xFF;
        }

        /// <summary>
        /// Fills seven RGB slots spaced 4 bytes apart, from offset 16 to 40. It leaves the fourth
        /// byte of each slot and the mode byte untouched, so callers set the mode afterwards.
        /// </summary>
        protected void SetColorfull()
        {
            LightParam[16] = 255;
            LightParam[17] = 0;
            LightParam[18] = 0;
            LightParam[20] = 255;
            LightParam[21] = 255;
            LightParam[22] = 255;
            LightParam[24] = 0;
            LightParam[25] = 255;
            LightParam[26] = 0;
            LightParam[28] = 0;
            LightParam[29] = 0;
            LightParam[30] = 255;
            LightParam[32] = 255;
            LightParam[33] = 0;
            LightParam[34] = 255;
            LightParam[36] = 255;
            LightParam[37] = 255;
            LightParam[38] = 0;
            LightParam[40] = 0;
            LightParam[41] = 255;
            LightParam[42] = 255;
        }


        public void SetEffectBreathingRainbow( Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x04;
        }

        /// <summary>
        /// Mode 0x09 has no entry in GetEffect, which then returns -1.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            LightParam[1] = 0x09;
        }

        /// <summary>
        /// Writes both colors and mode 0x0A, which GetEffect also maps to -1.
        /// </summary>
        public void SetEffectStartlightDualColors(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;
            LightParam[1] = 0x0A;
        }

        /// <summary>
        /// Sends only when the encoded block differs from the last one sent, so repeated identical
        /// updates are logged and dropped. The bus is looked up by the device path with the
        /// "WriteLightingPacket" contract.
        /// </summary>
        protected void WriteLightingPacket(string lighting)
        {
            if (string.Compare(lighting, buffered_lighting_packet) != 0)
            {
                buffered_lighting_packet = lighting;
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage<string>(lighting, "WriteLightingPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {

            // Bytes 48–62 give 120 bits, lowest bit first in each byte. So DeviceOffset 10 is bit
            // 2 of byte 49, and an offset of 120 or more throws.
            var lighting_on_set = new BitArray(LightParam.Skip(48).Take(15).ToArray());

            // byte[] keys compare by reference, so equal scancodes from different keys are not
            // merged.
            var result = new HashSet<byte[]>();
            foreach(var key in KeyMatrix)
            {
                if (lighting_on_set[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction action)
                    {
                        result.Add(action.Scancode);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same decoding as the overload above, but it works on the given block and key set and
        /// does not touch this instance.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte []mLightParam, ISet<KeyPosition> mKeyMatrix)
        {

            var lighting_on_set = new BitArray(mLightParam.Skip(48).Take(15).ToArray());

            var result = new HashSet<byte[]>();
            foreach (var key in mKeyMatrix)
            {
                if (lighting_on_set[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction action)
                    {
                        result.Add(action.Scancode);
                    }
                }
            }
            return result;

        }

        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            // Built empty, so every key not in the set is switched off when the bitmap is
            // overwritten.
            BitArray arr = new BitArray(120);
            foreach (var k in ligting_on_set)
            {
                // Matches on the key whose action is the same object as the button's current
                // action. If no key matches, key is null and the next line throws.
                var key = KeyMatrix.FirstOrDefault(o => {
                    if (o != null && k.CurrentAction is KBBaseAction action)
                    {
                        if (o.KeyAction == action)
                        {
                            return true;
                        }
                    }

                    return false;
                });

                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                arr.Set(key.DeviceOffset, true);
            }
            // A 120-bit array copies into exactly 15 bytes, which fill offsets 48–62 of the
            // 64-byte block.
            arr.CopyTo(LightParam, 48);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Encodes all 64 bytes as an 88-character base64 string. The string is both the payload
        /// and the key WriteLightingPacket compares.
        /// </summary>
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(LightParam);
        }

        /// <summary>
        /// Upserts by effect number. A new record gets only the primary fields and channel 0.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");

                var color_history = col.FindOne(o => o.Effect == effect);

                if (color_history == null)
                {
                    col.Insert(new ColorHistory { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0 });
                }
                else
                {
                    color_history.R = c.R;
                    color_history.G = c.G;
                    color_history.B = c.B;
                    col.Update(color_history);
                }
            }
        }


        /// <summary>
        /// Upserts only the secondary fields, so the primary fields of an existing record are kept.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");

                var color_history = col.FindOne(o => o.Effect == effect);

                if (color_history == null)
                {
                    col.Insert(new ColorHistory { Effect = effect, Channel = 0, RAlt = c_alt.R, GAlt = c_alt.G, BAlt = c_alt.B });
                }
                else
                {
                    color_history.RAlt = c_alt.R;
                    color_history.GAlt = c_alt.G;
                    color_history.BAlt = c_alt.B;
                    col.Update(color_history);
                }
            }
        }

        /// <summary>
        /// Writes both colors into one record per effect, as SetLightingEffect does before sending.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");

                var color_history = col.FindOne(o => o.Effect == effect);

                if (color_history == null)
                {
                    col.Insert(new ColorHistory { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0, RAlt = c_alt.R, GAlt = c_alt.G, BAlt = c_alt.B });
                }
                else
                {
                    color_history.R = c.R;
                    color_history.G = c.G;
                    color_history.B = c.B;
                    color_history.RAlt = c_alt.R;
                    color_history.GAlt = c_alt.G;
                    color_history.BAlt = c_alt.B;
                    col.Update(color_history);
                }
            }
        }


    }
}
