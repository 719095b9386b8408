/*
 * Holds the keyboard's 64-byte lighting parameter block, changes it in place for effect, color,
 * speed, brightness and per-key selection, and sends it to the device as a Base64 string over a
 * MessageBus looked up by the device path. The Effects table links an effect index, which the UI
 * sees through EffectOptions, to a setter that writes a device effect code into byte 2, and
 * GetEffect maps that byte back to the index. SetLightingEffect, SetPrimaryColor, SetAuxColor,
 * SetFrequency and SetCustomLightingOfSelectedKey each edit LightParam and then call
 * GetLigthingPacket and WriteLightingPacket, and the three color setters first save colors per
 * effect index in a LiteDB file. WriteLightingPacket drops a packet identical to the last one it
 * sent. GetColor and GetColorAlt read that history first and fall back to the bytes in LightParam.
 */
using LiteDB;
using Galbetor.Service;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.IO;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.Utility;

namespace Galbetor.Module.KG839U.Protocol
{
    public class Lighting
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Beyond the marked bytes: 0 and 1 are header bytes set by GetLigthingData, 5 is the USB
        /// backlight flag, 16–18 the primary RGB, 20–22 the auxiliary RGB, 24–42 further palette
        /// slots, and 0x30–0x3F a 128-bit per-key bitmap.
        /// </summary>
        public byte[] LightParam; // LightingEffect(byte)@2 , Brightness@3, LightingSpeed(byte)@4
        public bool UsbBackLight;
        /// <summary>
        /// Each KeyPosition's DeviceOffset is its bit index in the per-key bitmap at
        /// LightParam[0x30..0x3F], so offsets must stay below 128.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        private readonly PrimitiveDevice Device;
        /// <summary>
        /// Base64 text of the last packet actually sent, used by WriteLightingPacket to skip
        /// repeats; null until the first send.
        /// </summary>
        protected string buffered_lighting_packet;
        /// <summary>
        /// LiteDB file holding one ColorHistory record per effect index; every reader and writer
        /// below opens it in a using block and disposes it before returning.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG839U_color.db");
        /// <summary>
        /// Order matters: the list position is the effect index used by SetLightingEffect,
        /// GetEffect, EffectOptions and the color history, and it is not the device code, e.g.
        /// index 0 "surfing" writes 0x02 and index 11 "off" writes 0x00. Display strings are looked
        /// up once, when the type is initialized. No lambda reads c_alt.
        /// </summary>
        private static List<(string name, string Message, Action<Lighting, System.Windows.Media.Color,System.Windows.Media.Color> func)> Effects { get; } = new List<(string, string, Action<Lighting, System.Windows.Media.Color,System.Windows.Media.Color>)>{
            ("surfing", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (l, c, c_alt ) => { l.SetEffectSurfing(c); }),
            ("drifting", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (l, c, c_alt ) => { l.SetEffectDrifting(c); }),
            ("breathing_rainbow", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (l, c, c_alt ) => { l.SetEffectBreathingRainbow(c); }),
            ("breathing", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (l, c, c_alt ) => { l.SetEffectBreathing(c); }),
            ("static", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (l, c , c_alt) => { l.SetEffectStatic(c); }),
            ("customize", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (l, c, c_alt ) => { l.SetEffectCustomize(c); }),
            ("fading_trace", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"), (l, c, c_alt ) => { l.SetEffectFadingTrace(c); }),
            ("laser", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (l, c, c_alt ) => { l.SetEffectLaser(c); }),
            ("key_linkage", Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.KeyLinkage"), (l, c, c_alt ) => { l.SetEffectKeyLinkage(c); }),
            ("rotate", Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.Rotate"), (l, c, c_alt ) => { l.SetEffectRotate(c); }),
            ("colorful_cycle", Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.ColorfulCycle"), (l, c, c_alt ) => { l.SetEffectColorfulCycle(c); }),
            ("off", Legion.Haller.Internationalization.FindString("Legion.Mouse.Lighting.Off"), (l, c, c_alt ) => { l.SetEffectOff(); }),
        };

        public static List<string> EffectOptions { get; } = new List<string>();

        /// <summary>
        /// Fills EffectOptions in the same order as Effects, so a position chosen from
        /// EffectOptions can be passed straight to SetLightingEffect.
        /// </summary>
        static Lighting()
        {
            foreach (var effect in Effects)
            {
                EffectOptions.Add(effect.Message);
            }
        }

        /// <summary>
        /// Only the effect code is cleared; the color bytes stay, so a later effect setter that
        /// does not write colors reuses them.
        /// </summary>
        public void SetEffectOff()
        {
            LightParam[2] = 0x00;
        }

        /// <summary>
        /// Primary color goes to bytes 16–18 and effect code 0x05 to byte 2; the other single-color
        /// setters below follow this pattern with their own code.
        /// </summary>
        public void SetEffectStatic(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x05;
        }

        /// <summary>
        /// Loads the fixed palette and writes code 0x02, the code SetEffectSurfing also writes, so
        /// GetEffect reports this state as "surfing".
        /// </summary>
        public void SetEffectSpiral()
        {
            SetColorfull();
            LightParam[2] = 0x02;
        }

        public void SetEffectLaser(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x08;
        }

        public void SetEffectSurfing(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x02;
        }

        public void SetEffectRotate(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x0A;
        }

        public void SetEffectColorfulCycle(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x0B;
        }

        public void SetEffectDrifting(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x01;
        }

        public void SetEffectFadingTrace(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x07;
        }

        public void SetEffectCustomize(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x06;
        }

        public void SetEffectBreathing(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x04;
        }

        public void SetEffectKeyLinkage(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x09;
        }

        /// <summary>
        /// Writes a fixed primary color into bytes 16–18 without touching the effect code.
        /// </summary>
        protected void SetDefaultPrimaryColor()
        {
            LightParam[16] = 0x25;
            LightParam[17] = 0x7E;
            LightParam[18] = 0xEF;
        }

        /// <summary>
        /// Writes a fixed auxiliary color into bytes 20–22 without touching the effect code.
        /// </summary>
        protected void SetDefaultAuxColor()
        {
            LightParam[20] = 0xFF;
            LightParam[21] = 0xFF;
            LightParam[22] = 0xFF;
        }

        /// <summary>
        /// Writes seven RGB slots spaced four bytes apart, starting at 16, 20, 24 and so on up to
        /// 40; the fourth byte of each slot is left as it was, and the last write at 42 stays below
        /// the key bitmap at 0x30.
        /// </summary>
        protected void SetColorfull()
        {
            LightParam[16] = 0xFF;
            LightParam[17] = 0x00;
            LightParam[18] = 0x00;

            LightParam[20] = 0xFF;
            LightParam[21] = 0xFF;
            LightParam[22] = 0xFF;

            LightParam[24] = 0x00;
            LightParam[25] = 0xFF;
            LightParam[26] = 0x00;

            LightParam[28] = 0x00;
            LightParam[29] = 0x00;
            LightParam[30] = 0xFF;

            LightParam[32] = 0xFF;
            LightParam[33] = 0x00;
            LightParam[34] = 0xFF;

            LightParam[36] = 0xFF;
            LightParam[37] = 0xFF;
            LightParam[38] = 0x00;

            LightParam[40] = 0x00;
            LightParam[41] = 0xFF;
            LightParam[42] = 0xFF;
        }

        public void SetEffectBreathingRainbow(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x03;
        }

        /// <summary>
        /// Code 0x09 is also the "key_linkage" code, so GetEffect reports this state as
        /// "key_linkage".
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            LightParam[2] = 0x09;
        }

        /// <summary>
        /// Writes both colors and code 0x0A, the "rotate" code, so GetEffect reports this state as
        /// "rotate".
        /// </summary>
        public void SetEffectStartlightDualColors(System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;

            LightParam[2] = 0x0A;
        }

        /// <summary>
        /// True only when byte 2 holds 0x06; an unknown code makes GetEffect return -1, which never
        /// matches.
        /// </summary>
        internal bool IsLayoutEnable() // In Custom Mode
        {
            if (GetEffect() == GetEffectByName("customize"))
                return true;
            return false;
        }

        /// <summary>
        /// UsbBackLight is set first so GetLigthingData copies it into byte 5, and the effect
        /// setter runs before the packet is built so the packet carries the new code and colors. A
        /// value outside 0–11 throws from the list indexer before anything is written. History is
        /// saved under the effect index, not the device code.
        /// </summary>
        internal void SetLightingEffect(int value, System.Windows.Media.Color c, System.Windows.Media.Color c_alt, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            Logger.Trace("lighting {0}", value);
            Effects[value].func(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Replaces bytes 20–22 whatever effect is active; the effect argument only selects the
        /// history record to update.
        /// </summary>
        internal void SetAuxColor(int effect, System.Windows.Media.Color value, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;
            SaveHistoryAuxColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        internal void SetPrimaryColor(int effect, System.Windows.Media.Color value, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;
            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Reads 0x40 bytes; the stream must hold them all, since ReadBytes returns a shorter array
        /// at end of stream and later code indexes up to 0x3F. Only a byte 5 of exactly 1 gives
        /// true; GetLigthingData later rewrites byte 5 as 0 or 1.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(0x40);
            Device = device;
            KeyMatrix = Matrix;
            if (LightParam[5] == (byte)1)
            {
                UsbBackLight = true;
            }
            else
            {
                UsbBackLight = false;
            }
        }


        /// <summary>
        /// Linear scan by name; an unknown name gives the default tuple, which is not in the list,
        /// so IndexOf returns -1.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var ret = Effects.Where(e => e.name == name).FirstOrDefault();
            return Effects.IndexOf(ret);
        }


        /// <summary>
        /// Maps the device code back to the list index, e.g. byte 2 = 0x05 gives "static", which
        /// sits at index 4; any code above 0x0B gives -1.
        /// </summary>
        public int GetEffect()
        {
            switch (LightParam[2])
            {
                case 0x00:
                    return GetEffectByName("off");
                case 0x01:
                    return GetEffectByName("drifting");
                case 0x02:
                    return GetEffectByName("surfing");
                case 0x03:
                    return GetEffectByName("breathing_rainbow");
                case 0x04:
                    return GetEffectByName("breathing");
                case 0x05:
                    return GetEffectByName("static");
                case 0x06:
                    return GetEffectByName("customize");
                case 0x07:
                    return GetEffectByName("fading_trace");
                case 0x08:
                    return GetEffectByName("laser");
                case 0x09:
                    return GetEffectByName("key_linkage");
                case 0x0A:
                    return GetEffectByName("rotate");
                case 0x0B:
                    return GetEffectByName("colorful_cycle");
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Color is reported as editable for static, fading_trace, customize and breathing only;
        /// each check calls GetEffect again.
        /// </summary>
        public bool IsColorEnable()
        {
            if (GetEffect() == GetEffectByName("static"))
                return true;
            if (GetEffect() == GetEffectByName("fading_trace"))
                return true;
            if (GetEffect() == GetEffectByName("customize"))
                return true;
            if (GetEffect() == GetEffectByName("breathing"))
                return true;
            return false;
        }

        /// <summary>
        /// Always false, so no effect reports its alternate color as editable.
        /// </summary>
        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// Speed is reported as adjustable for laser, drifting, breathing, breathing_rainbow,
        /// surfing and rotate only.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            if (GetEffect() == GetEffectByName("laser"))
                return true;
            if (GetEffect() == GetEffectByName("drifting"))
                return true;
            if (GetEffect() == GetEffectByName("breathing"))
                return true;
            if (GetEffect() == GetEffectByName("breathing_rainbow"))
                return true;
            if (GetEffect() == GetEffectByName("surfing"))
                return true;
            if (GetEffect() == GetEffectByName("rotate"))
                return true;
            return false;
        }

        /// <summary>
        /// With init false the saved history for the effect index wins; without a record it falls
        /// back to bytes 16–18, or to a fixed color when those are all zero. With init true it
        /// skips the database and returns bytes 16–18 with full alpha.
        /// </summary>
        public System.Windows.Media.Color GetColor(int effect, bool init = false)
        {
            if(!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var collection = db.GetCollection<ColorHistory>("ColorHistory");

                    var ret = collection.FindOne(o => o.Effect == effect);
                    if (ret != null)
                    {
                        return ret.CreateColor();
                    }else
                    {
                        if (LightParam[16] == 0 && LightParam[17] == 0 && LightParam[18] == 0)
                        {
                            return System.Windows.Media.Color.FromRgb(0xD7, 0x1B, 0x1A);
                        } else
                        {
                            return System.Windows.Media.Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                        }
                    }

                }
            }
            else
            {
                return new System.Windows.Media.Color() { R = LightParam[16], G = LightParam[17], B = LightParam[18], A = 0xFF };
            }
        }

        /// <summary>
        /// Without a history record this returns black, not the auxiliary bytes; with init true it
        /// returns bytes 20–22 with full alpha.
        /// </summary>
        public System.Windows.Media.Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var collection = db.GetCollection<ColorHistory>("ColorHistory");

                    var ret = collection.FindOne(o => o.Effect == effect);
                    if (ret != null)
                    {
                        return ret.CreateAltColor();
                    }
                    else
                    {
                        return System.Windows.Media.Color.FromRgb(0x00, 0x00, 0x00);

                    }

                }
            }
            else
            {
                return new System.Windows.Media.Color() { R = LightParam[20], G = LightParam[21], B = LightParam[22], A = 0xFF };
            }
        }

        /// <summary>
        /// Raw speed byte, kept by SetFrequency within 0–3.
        /// </summary>
        internal int GetFrequency()
        {
            return LightParam[4];
        }

        /// <summary>
        /// Clamps to 0–3 before narrowing to a byte, e.g. 7 becomes 3 and -1 becomes 0, so the cast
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

            var test = (byte)value;
            LightParam[4] = test;
            WriteLightingPacket(GetLigthingPacket());
        }


        public int GetBrightness()
        {
            return LightParam[3];
        }

        /// <summary>
        /// Cycles brightness downward and wraps, e.g. 2 to 1 to 0 to 2; a stored value above 2 just
        /// decrements. No packet is sent here, so the caller has to send one.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            var b = LightParam[3];
            if (b > 0x00)
                b--;
            else
                b = 0x02;
            LightParam[3] = b;
        }

        /// <summary>
        /// A packet equal to the last one sent is dropped; the first call always sends, because a
        /// non-null string compares greater than the null buffer.
        /// </summary>
        public void WriteLightingPacket(string lighting)
        {
            if (string.Compare(lighting, buffered_lighting_packet) != 0)
            {
                buffered_lighting_packet = lighting;
                // The bus is looked up on every send, using the device path as the contract, so
                // each device instance talks only to its own bus.
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
            }
            else
                Logger.Trace("Ignore Write");
        }

        /// <summary>
        /// BitArray takes bit 0 as the lowest bit of the first byte, so DeviceOffset 10 reads bit 2
        /// of LightParam[0x31]. Keys whose action is not a KBBaseAction are skipped even when their
        /// bit is set.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            var bitArray = new BitArray(LightParam.Skip(0x30).Take(0x10).ToArray());

            // HashSet of byte arrays compares them by reference, so two equal scancode arrays that
            // are different instances both stay in the set.
            var keyNames = new HashSet<byte[]>();
            foreach (KeyPosition key in this.KeyMatrix)
            {
                if (bitArray[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction kbAction)
                    {
                        keyNames.Add(kbAction.Scancode);
                    }
                }
            }

            return keyNames;
        }

        /// <summary>
        /// Same decoding as the overload above, but on a caller-supplied parameter block and key
        /// set instead of this instance's fields.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, ISet<KeyPosition> mKeyMatrix)
        {
            var bitArray = new BitArray(mLightParam.Skip(0x30).Take(0x10).ToArray());

            var keyNames = new HashSet<byte[]>();
            foreach (KeyPosition key in mKeyMatrix)
            {
                if (bitArray[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction kbAction)
                    {
                        keyNames.Add(kbAction.Scancode);
                    }
                }
            }

            return keyNames;
        }

        /// <summary>
        /// Starts from an all-clear 128-bit map, so any key not in the given set loses its bit; the
        /// map replaces the whole bitmap rather than merging into it.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            var bitArray = new BitArray(0x10*8);// Reset
            foreach (IDeviceButtonAction k in ligting_on_set)
            {
                // Finds the KeyPosition whose KeyAction is == to the button's current
                // KBBaseAction; if none matches, key is null and the trace line below throws
                // before any bit is set.
                var key = this.KeyMatrix.FirstOrDefault(o =>
                    {
                        if (o == null) return false;
                        if (k.CurrentAction is KBBaseAction kbAction)
                        {
                            return o.KeyAction == kbAction;
                        }
                        return false;
                    }

                );
                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                bitArray.Set(key.DeviceOffset, true);
            }
            // Writes exactly 16 bytes at 0x30–0x3F, overwriting the previous selection.
            bitArray.CopyTo(LightParam, 0x30);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Encodes all 64 bytes, so the result is a snapshot that later edits to LightParam do not
        /// change.
        /// </summary>
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(GetLigthingData());
        }

        /// <summary>
        /// Returns the live LightParam array, not a copy, after stamping the two header bytes and
        /// syncing byte 5 with UsbBackLight; changing the result changes this object's state.
        /// </summary>
        public byte[] GetLigthingData()
        {
            LightParam[0] = 0x14;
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
         /// Upserts by effect index: a new record gets the primary color with Channel 0 and leaves
         /// the alternate fields unset by this call, and an existing record keeps its alternate
         /// color.
         /// </summary>
         protected void SaveHistoryPrimaryColor(int effect, System.Windows.Media.Color c)
         {
             using (var db = new LiteDatabase(ColorHistoryDbPath))
             {
                 var collection = db.GetCollection<ColorHistory>("ColorHistory");

                 var ret = collection.FindOne(o => o.Effect == effect);
                 if (ret == null)
                 {
                     collection.Insert(new ColorHistory()
                     {
                         R = c.R,
                         G = c.G,
                         B = c.B,
                         Effect = effect,
                         Channel = 0,
                     });
                 }
                 else
                 {
                     ret.R = c.R;
                     ret.G = c.G;
                     ret.B = c.B;
                     collection.Update(ret);
                 }
             }
         }

         /// <summary>
         /// Mirror of SaveHistoryPrimaryColor for the auxiliary color; an existing record keeps its
         /// primary fields.
         /// </summary>
         protected void SaveHistoryAuxColor(int effect, System.Windows.Media.Color c_alt)
         {
             using (var db = new LiteDatabase(ColorHistoryDbPath))
             {
                 var collection = db.GetCollection<ColorHistory>("ColorHistory");

                 var ret = collection.FindOne(o => o.Effect == effect);
                 if (ret == null)
                 {
                     collection.Insert(new ColorHistory()
                     {
                         Effect = effect,
                         Channel = 0,
                         RAlt = c_alt.R,
                         GAlt = c_alt.G,
                         BAlt = c_alt.B,
                     });
                 }
                 else
                 {
                     ret.RAlt = c_alt.R;
                     ret.GAlt = c_alt.G;
                     ret.BAlt = c_alt.B;
                     collection.Update(ret);
                 }
             }
         }

         /// <summary>
         /// Writes both colors in one record, so choosing an effect also overwrites any auxiliary
         /// color saved earlier for it, even though no effect setter uses c_alt.
         /// </summary>
         protected void SaveHistoryColor(int effect, System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
         {
             using (var db = new LiteDatabase(ColorHistoryDbPath))
             {
                 var collection = db.GetCollection<ColorHistory>("ColorHistory");

                 var ret = collection.FindOne(o => o.Effect == effect);
                 if (ret == null)
                 {
                     collection.Insert(new ColorHistory()
                     {
                         R = c.R,
                         G = c.G,
                         B = c.B,
                         Effect = effect,
                         Channel = 0,
                         RAlt = c_alt.R,
                         GAlt = c_alt.G,
                         BAlt = c_alt.B,
                     });
                 }else
                 {
                     ret.R = c.R;
                     ret.G = c.G;
                     ret.B = c.B;
                     ret.RAlt = c_alt.R;
                     ret.GAlt = c_alt.G;
                     ret.BAlt = c_alt.B;
                     collection.Update(ret);
                 }
             }
         }
    }
}
