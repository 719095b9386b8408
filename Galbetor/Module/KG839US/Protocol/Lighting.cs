/*
 * Keeps a 64-byte lighting parameter block for a keyboard, edits it when an effect, color,
 * frequency, brightness or per-key mask is chosen, and sends it Base64-encoded over a message bus.
 * The static Effects table links each effect's list index, which the UI uses, to a setter that
 * writes the mode byte and colors. GetEffect maps the stored mode byte back to that index.
 * SetLightingEffect, SetPrimaryColor, SetAuxColor and SetFrequency also record colors per effect
 * in a LiteDB file and then call WriteLightingPacket, which sends only when the packet differs
 * from the last one sent.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using ReactiveUI;
using Splat;

using Galbetor.Service;
using Galbetor.Utility;
using Galbetor.UI.KeyLayout;
using NLog;
using LiteDB;
using Collections = System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction;
using System.Windows.Media;
using Legion.Haller;

namespace Galbetor.Module.KG839US.Protocol
{
    public class Lighting
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Block read from the device and sent back whole. Byte 2 holds the mode, 3 the brightness,
        /// 4 the frequency, 5 the USB backlight flag, 16-18 the primary RGB, 20-22 the auxiliary
        /// RGB, and 48-63 a 128-bit per-key mask.
        /// </summary>
        public byte[] LightParam;
        /// <summary>
        /// Copied into byte 5 by GetLigthingData each time a packet is built, so it overrides
        /// whatever byte 5 held.
        /// </summary>
        public bool UsbBackLight;
        /// <summary>
        /// Keys whose DeviceOffset indexes a bit in the per-key mask; offsets must be below 128.
        /// </summary>
        public Collections.ISet<KeyPosition> KeyMatrix;
        private readonly PrimitiveDevice Device;
        /// <summary>
        /// One LiteDB file holds the per-effect color history read by GetColor/GetColorAlt and
        /// written by the SaveHistory methods.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("sytemex_user_KG839US_color.db");


        /// <summary>
        /// Base64 text of the last packet sent; WriteLightingPacket compares against it to drop
        /// unchanged writes.
        /// </summary>
        protected string buffered_lighting_packet;
        /*
         * (Key, Language Key, Action)
         */
        static Collections.List<(string, string, Action<Lighting, Color, Color>)> Effects { get; } = new Collections.List<(string, string, Action<Lighting, Color, Color>)>
        {
            ("surfing", Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectSurfing(c); }),
            ("drifting", Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (Lighting l, Color c, Color c_alt) => { l.SetEffectDrifting(c); }),
            ("breathing_rainbow", Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathingRainbow(c); }),
            ("breathing", Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathing(c); }),
            ("static", Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (Lighting l, Color c, Color c_alt) => { l.SetEffectStatic(c); }),
            ("customize", Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (Lighting l, Color c, Color c_alt) => { l.SetEffectCustomize(c); }),
            ("fading_trace", Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"), (Lighting l, Color c, Color c_alt) => { l.SetEffectFadingTrace(c); }),
            ("laser", Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (Lighting l, Color c, Color c_alt) => { l.SetEffectLaser(c); }),
            
            ("key_linkage", Internationalization.FindString("sytemex.Keyboard.Lighting.KeyLinkage"), (Lighting l, Color c, Color c_alt) => { l.SetEffectKeyLinkage(c); }),
            ("rotate", Internationalization.FindString("sytemex.Keyboard.Lighting.Rotate"), (Lighting l, Color c, Color c_alt) => { l.SetEffectRotate(c); }),
            ("colorful_cycle", Internationalization.FindString("sytemex.Keyboard.Lighting.ColorfulCycle"), (Lighting l, Color c, Color c_alt) => { l.SetEffectColorfulCycle(c); }),
            //Add-on for mouse
            ("off", Internationalization.FindString("Legion.Mouse.Lighting.Off"), (Lighting l, Color c, Color c_alt) => { l.SetEffectOff(); })
        };

        /// <summary>
        /// Filled in Effects order by the static constructor, so an option's position is the effect
        /// index passed to SetLightingEffect, GetColor and the history methods.
        /// </summary>
        public static Collections.List<string> EffectOptions { get; } = new Collections.List<string>();

        static Lighting()
        {
            // Display strings are fetched once, when the type is first used.
            foreach (var effect in Effects)
            {
                EffectOptions.Add(effect.Item2);
            }
        }

        public void SetEffectOff()
        {
            // Mode 0 is the value GetEffect reports as "off"; colors are left as they were.
            LightParam[2] = 0;
        }

        public void SetEffectStatic(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            // The mode byte is set after the color; each of these setters only stages bytes, and
            // nothing is sent until WriteLightingPacket runs.
            LightParam[2] = 5;
        }

        public void SetEffectSpiral()
        {
            // Loads the multi-color palette first, then the mode; mode 2 is the value GetEffect
            // reports as "surfing".
            SetColorfull();
            LightParam[2] = 2;
        }

        public void SetEffectLaser(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 8;
        }

        public void SetEffectSurfing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 2;
        }

        public void SetEffectRotate(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 10;
        }

        public void SetEffectColorfulCycle(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 11;
        }

        public void SetEffectDrifting(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 1;
        }


        public void SetEffectFadingTrace(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 7;
        }

        public void SetEffectCustomize(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 6;
        }

        public void SetEffectBreathing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 4;
        }

        public void SetEffectKeyLinkage(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 9;
        }

        protected void SetDefaultPrimaryColor()
        {
            // Fixed default primary color; only bytes 16-18 change, not the mode.
            LightParam[16] = 0x25;
            LightParam[17] = 0x7e;
            LightParam[18] = 0xef;
        }

        protected void SetDefaultAuxColor()
        {
            // Auxiliary color defaults to white.
            LightParam[20] = 0xff;
            LightParam[21] = 0xff;
            LightParam[22] = 0xff;
        }

        protected void SetColorfull()
        {
            // Fills the color slots at 16, 20, 24, 28, 32, 36 and 40 with three RGB bytes each;
            // the byte after each slot is left untouched.
            LightParam[16] = 0xff; // red
            LightParam[17] = 0x00; // green
            LightParam[18] = 0x00; // blue
            LightParam[20] = 0xff;
            LightParam[21] = 0xff;
            LightParam[22] = 0xff;
            LightParam[24] = 0x00;
            LightParam[25] = 0xff;
            LightParam[26] = 0x00;
            LightParam[28] = 0x00;
            LightParam[29] = 0x00;
            LightParam[30] = 0xff;
            LightParam[32] = 0xff;
            LightParam[33] = 0x00;
            LightParam[34] = 0xff;
            LightParam[36] = 0xff;
            LightParam[37] = 0xff;
            LightParam[38] = 0x00;
            LightParam[40] = 0x00;
            LightParam[41] = 0xff;
            LightParam[42] = 0xff;
        }


        public void SetEffectBreathingRainbow(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 3;
        }

        public void SetEffectStarlight()
        {
            SetColorfull();
            // Mode 9 is the value GetEffect reports as "key_linkage".
            LightParam[2] = 9;
        }

        public void SetEffectStartlightDualColors(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;
            // Writes both color slots; mode 10 is the value GetEffect reports as "rotate".
            LightParam[2] = 10;
        }

        internal bool IsLayoutEnable()
        {
            // True only when the stored mode byte is 6, which GetEffect maps to "customize", the
            // mode that uses the per-key mask.
            return GetEffect() == GetEffectByName("customize") ? true : false;
        }
        /// <summary>
        /// value is an index into Effects, not a mode byte. For example, index 4 runs
        /// SetEffectStatic and sets mode 5. The colors are saved under that index before the packet
        /// is built and sent.
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            Logger.Trace("lighting {0}", value);
            // An index outside 0..11 throws before anything is saved or sent.
            Effects[value].Item3(this, c, c_alt);

            SaveHistoryColor(value, c, c_alt);

            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Only the auxiliary bytes change; the mode stays, and the color is stored under the given
        /// effect index.
        /// </summary>
        internal void SetAuxColor(int effect, Color value, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;


            SaveHistoryAuxColor(effect, value);

            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Only the primary bytes change; the mode stays, and the color is stored under the given
        /// effect index.
        /// </summary>
        internal void SetPrimaryColor(int effect, Color value, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;


            SaveHistoryPrimaryColor(effect, value);


            WriteLightingPacket(GetLigthingPacket());
        }
        /// <summary>
        /// Reads exactly the next 64 bytes from the stream as the parameter block; the backlight
        /// flag is taken from byte 5 of that block.
        /// </summary>
        public Lighting(BinaryReader reader, Collections.ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);

            Device = device;
            KeyMatrix = Matrix;

            if(LightParam[5] == 0x01)
            {
                UsbBackLight = true;
            }
            else
            {
                UsbBackLight = false;
            }
        }
        /// <summary>
        /// Returns -1 for a name not in Effects, because the default tuple from FirstOrDefault is
        /// not in the list.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var item = Effects.Where(e => e.Item1 == name).FirstOrDefault();
            return Effects.IndexOf(item);
        }
        /// <summary>
        /// Turns the device mode byte into a UI index. For example, byte 2 gives "surfing", which
        /// is index 0, and byte 0 gives "off", index 11. Bytes above 11 give -1.
        /// </summary>
        public int GetEffect()
        {
            switch (LightParam[2])
            {
                case 0:
                    return GetEffectByName("off");
                case 1:
                    return GetEffectByName("drifting");
                case 2:
                    return GetEffectByName("surfing");
                case 3:
                    return GetEffectByName("breathing_rainbow");
                case 4:
                    return GetEffectByName("breathing");
                case 5:
                    return GetEffectByName("static");
                case 6:
                    return GetEffectByName("customize");
                case 7:
                    return GetEffectByName("fading_trace");
                case 8:
                    return GetEffectByName("laser");
                case 9:
                    return GetEffectByName("key_linkage");
                case 10:
                    return GetEffectByName("rotate");
                case 11:
                    return GetEffectByName("colorful_cycle");
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Effects that show a primary color picker: static, fading_trace, customize and breathing.
        /// </summary>
        public bool IsColorEnable()
        {
            if (GetEffect() == GetEffectByName("static"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("fading_trace"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("customize"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("breathing"))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// No effect offers an auxiliary color picker.
        /// </summary>
        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// Effects that accept a speed setting: laser, drifting, breathing, breathing_rainbow,
        /// surfing and rotate.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            if (GetEffect() == GetEffectByName("laser"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("drifting"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("breathing"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("breathing_rainbow"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("surfing"))
            {
                return true;
            }
            if (GetEffect() == GetEffectByName("rotate"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// With init false, a saved history color for the effect index comes first; without one,
        /// the code falls back to a fixed red or to the current primary bytes. With init true, it
        /// returns the current primary bytes as an opaque color.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            if (init == false)
            {
                // Each call opens and disposes the database file, so the color is read fresh every
                // time.
                using (var perferences = new LiteDB.LiteDatabase(ColorHistoryDbPath))
                {
                    var colors = perferences.GetCollection<ColorHistory>("ColorHistory");
                    var item = colors.FindOne(o => o.Effect == effect);

                    if (item != null)
                    {
                        return item.CreateColor();
                    }

                    if (LightParam[16] == 0 && LightParam[17] == 0 && LightParam[19] == 0)
                        return Color.FromRgb(215, 27, 26);
                    return Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                }
            }

            return new Color
            {
                R = LightParam[16],
                G = LightParam[17],
                B = LightParam[18],
                A = 255
            };
        }

        /// <summary>
        /// Same lookup order as GetColor, but for the auxiliary color; with no saved record it
        /// returns black.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (init == false)
            {
                using (var perferences = new LiteDB.LiteDatabase(ColorHistoryDbPath))
                {
                    var colors = perferences.GetCollection<ColorHistory>("ColorHistory");
                    var item = colors.FindOne(o => o.Effect == effect);

                    if (item != null)
                    {
                        return item.CreateAltColor();
                    }

                    return Color.FromRgb(0, 0, 0);
                }
            }

            return new Color
            {
                R = LightParam[20],
                G = LightParam[21],
                B = LightParam[22],
                A = 255
            };
        }
        /// <summary>
        /// Byte 4, kept in the range 0..3 when set through SetFrequency.
        /// </summary>
        internal int GetFrequency()
        {
            return LightParam[4];
        }

        /// <summary>
        /// Clamps to 0..3 before narrowing to a byte, so 7 stores 3 and -2 stores 0, and the cast
        /// never wraps.
        /// </summary>
        internal void SetFrequency(int value, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            if (value < 0)
            {
                value = 0;
            }
            if (value > 3)
            {
                value = 3;
            }
            byte freq_value = (byte)value;
            LightParam[4] = freq_value;

            WriteLightingPacket(GetLigthingPacket());
        }

        public int GetBrightness()
        {
            return LightParam[3];
        }
        /// <summary>
        /// Steps brightness down and wraps from 0 to 2, giving 2, 1, 0, 2. A stored 5 becomes 4.
        /// Only byte 3 changes, and no packet is sent here.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            byte brightness = LightParam[3];
            if (brightness > 0)
            {
                brightness--;
            }
            else
            {
                brightness = 2;
            }
            LightParam[3] = brightness;
        }

        /// <summary>
        /// The first call always sends, because nothing has been buffered yet. A repeated identical
        /// packet is skipped.
        /// </summary>
        public void WriteLightingPacket(string lighting)
        {
            if (string.Compare(lighting, buffered_lighting_packet) != 0)
            {
                buffered_lighting_packet = lighting;
                // The bus is looked up by the device path as the service contract, so each device
                // gets its own bus.
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        internal Collections.ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            // Bytes 48-63 form a 128-bit mask. BitArray reads bits low-first within each byte, so
            // offset 10 is bit 2 of byte 49.
            var mask = new BitArray(LightParam.Skip(48).Take(16).ToArray());
            var keyCodes = new Collections.HashSet<byte[]>();

            foreach (KeyPosition k in KeyMatrix)
            {
                if (mask[k.DeviceOffset] == true)
                {
                    // Only keys whose action is a KBBaseAction contribute; others are skipped even
                    // if their bit is set.
                    if (k.KeyAction is KBBaseAction o)
                        keyCodes.Add(o.Scancode);
                }
            }

            return keyCodes;
        }
        /// <summary>
        /// Same as the overload above, but reads the mask and key set passed in instead of this
        /// instance's fields.
        /// </summary>
        internal Collections.ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, Collections.ISet<KeyPosition> mKeyMatrix)
        {
            var mask = new BitArray(mLightParam.Skip(48).Take(16).ToArray());
            var keyCodes = new Collections.HashSet<byte[]>();

            foreach (KeyPosition k in mKeyMatrix)
            {
                if (mask[k.DeviceOffset] == true)
                {
                    if (k.KeyAction is KBBaseAction o)
                        keyCodes.Add(o.Scancode);
                }
            }

            return keyCodes;
        }

        /// <summary>
        /// Rebuilds the whole mask from the given set, so keys not in it are switched off. The mask
        /// is written into bytes 48-63 and sent at once.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(Collections.ISet<IDeviceButtonAction> ligting_on_set)
        {
            var mask = new BitArray(128, false);

            foreach (IDeviceButtonAction k in ligting_on_set)
            {
                // Keys are matched by reference between the action's CurrentAction and the matrix
                // entry's KeyAction.
                KeyPosition key = KeyMatrix.FirstOrDefault(o =>
                {
                    if (o != null)
                    {
                        if (k.CurrentAction is Galbetor.UI.KeyAction.Keyboard.KBBaseAction l)
                            return (object)o.KeyAction == l;
                    }
                    return false;
                });
                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                mask.Set(key.DeviceOffset, true);
            }
            // 128 bits fill exactly 16 bytes, ending at index 63, the last byte of the block.
            mask.CopyTo(LightParam, 48);
            WriteLightingPacket(GetLigthingPacket());
        }
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(GetLigthingData());
        }

        /// <summary>
        /// Stamps the fixed header bytes 0 and 1 and the backlight flag into LightParam itself,
        /// then returns that same array rather than a copy.
        /// </summary>
        public byte[] GetLigthingData()
        {
            LightParam[0] = 20;
            LightParam[1] = 0x01;

            if (UsbBackLight)
            {
                LightParam[5] = 0x01;
            }
            else
            {
                LightParam[5] = 0x00;
            }
            return LightParam;
        }

        /// <summary>
        /// Upserts by effect index. A new record gets only the primary color, so its auxiliary
        /// fields keep their defaults.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var perferences = new LiteDB.LiteDatabase(ColorHistoryDbPath))
            {
                var colors = perferences.GetCollection<ColorHistory>("ColorHistory");

                var item = colors.FindOne(o => o.Effect == effect);
                if (item == null)
                {
                    colors.Insert(new ColorHistory
                                {
                                    R = c.R,
                                    G = c.G,
                                    B = c.B,
                                    Effect = effect,
                                    Channel = 0
                                });
                }
                else
                {
                    item.R = c.R; item.G = c.G; item.B = c.B;
                    colors.Update(item);
                }
            }
        }

        /// <summary>
        /// Upserts only the auxiliary color for the effect; a new record leaves its primary fields
        /// at their defaults.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var perferences = new LiteDB.LiteDatabase(ColorHistoryDbPath))
            {
                var colors = perferences.GetCollection<ColorHistory>("ColorHistory");

                var item = colors.FindOne(o => o.Effect == effect);
                if (item == null)
                {
                    colors.Insert(new ColorHistory
                    {
                        Effect = effect,
                        Channel = 0,
                        RAlt = c_alt.R,
                        GAlt = c_alt.G,
                        BAlt = c_alt.B
                    });
                }
                else
                {
                    item.RAlt = c_alt.R; item.GAlt = c_alt.G; item.BAlt = c_alt.B;
                    colors.Update(item);
                }
            }
        }

        /// <summary>
        /// Writes both colors for the effect in one record, inserting it when no record exists yet
        /// and otherwise updating it.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var perferences = new LiteDB.LiteDatabase(ColorHistoryDbPath))
            {
                var colors = perferences.GetCollection<ColorHistory>("ColorHistory");

                var item = colors.FindOne(o => o.Effect == effect);
                if (item == null)
                {
                    colors.Insert(new ColorHistory
                    {
                        R = c.R,
                        G = c.G,
                        B = c.B,
                        Effect = effect,
                        Channel = 0,
                        RAlt = c_alt.R,
                        GAlt = c_alt.G,
                        BAlt = c_alt.B
                    });
                }
                else
                {
                    item.R = c.R; item.G = c.G; item.B = c.B;
                    item.RAlt = c_alt.R; item.GAlt = c_alt.G; item.BAlt = c_alt.B;
                    colors.Update(item);
                }
            }
        }
    }
}
