/*
 * Keeps a keyboard's lighting state as a 53-byte parameter block, changes it through effect,
 * color, speed and per-key setters, and sends it to the device as a Base64 string over a message
 * bus. Byte 0 holds the device's mode code, while the rest of the app uses effect indices, which
 * are positions in the static Effects table; GetEffect and GetEffectByName convert between the
 * two. Most setters edit the block, save the chosen colors per effect index in a LiteDB file, and
 * then call WriteLightingPacket. That call sends a packet only when it differs from the last one
 * sent. Color getters read that saved history first and fall back to the colors stored in the
 * block.
 */
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using LiteDB;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Galbetor.Service;

namespace Galbetor.Module.KG838.Protocol
{
    public class Lighting
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Raw parameter block read in the constructor. Byte 0 is the mode code, bytes 2..4 hold
        /// the static color as B,G,R, bytes 17..19 hold the breathing/customize color as B,G,R,
        /// byte 12 holds speed, and bytes from 38 on hold the per-key on/off bitmask.
        /// </summary>
        public byte[] LightParam;
        /// <summary>
        /// Set by GetLigthingPacket to 0 when the effect is "off" and to 1 otherwise; it is not
        /// part of the encoded packet.
        /// </summary>
        public int LightSwitch;
        /// <summary>
        /// Key positions whose DeviceOffset is a bit index into the per-key mask at byte 38.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        /// <summary>
        /// Its DevicePath is the contract name used to find the MessageBus in WriteLightingPacket.
        /// </summary>
        private readonly PrimitiveDevice Device ;
        /// <summary>
        /// Last packet string handed to the bus. It starts null, so the first packet is always
        /// sent.
        /// </summary>
        protected string buffered_lighting_packet;
        /// <summary>
        /// LiteDB file that stores one ColorHistory record per effect index, used by the
        /// GetColor/GetColorAlt readers and the SaveHistory writers.
        /// </summary>
        protected string ColorHistoryDbPath = Utility.CommonPath.GetFilePath("legion_user_KG838_color.db");
        /// <summary>
        /// Each entry is (internal key, localized label, setter). The list position is the effect
        /// index used throughout the class, for example surfing 0, breathing 3, static 4, customize
        /// 5, off 9, so reordering entries changes every index already saved in the color history.
        /// </summary>
        private static List<(string, string, Action<Lighting, Color, Color>)> Effects { get; } =
       new List<(string, string, Action<Lighting, Color, Color>)>
       {
            ("surfing", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (Lighting l, Color c, Color c_alt) => l.SetEffectSurfing(c)),
            ("drifting", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (Lighting l, Color c, Color c_alt) => l.SetEffectDrifting(c)),
            ("breathing_rainbow", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (Lighting l, Color c, Color c_alt) => l.SetEffectBreathingRainbow(c)),
            ("breathing", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (Lighting l, Color c, Color c_alt) => l.SetEffectBreathing(c)),
            ("static", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (Lighting l, Color c, Color c_alt) => l.SetEffectStatic(c)),
            ("customize", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (Lighting l, Color c, Color c_alt) => l.SetEffectCustomize(c)),
            ("laser", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (Lighting l, Color c, Color c_alt) => l.SetEffectLaser(c)),
            ("rotate", Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.Rotate"), (Lighting l, Color c, Color c_alt) => l.SetEffectRotate(c)),
            ("colorful_cycle", Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.ColorfulCycle"), (Lighting l, Color c, Color c_alt) => l.SetEffectColorfulCycle(c)),
            ("off", Legion.Haller.Internationalization.FindString("Legion.Mouse.Lighting.Off"), (Lighting l, Color c, Color c_alt) => l.SetEffectOff()),
       };

        /// <summary>
        /// UI labels in the same order as Effects, so a selected label's position can be passed
        /// directly to SetLightingEffect.
        /// </summary>
        public static List<string> EffectOptions { get; } = new List<string>();

        /// <summary>
        /// Static field initializers run in textual order before this body, so Effects is already
        /// built when its labels are copied here.
        /// </summary>
        static Lighting()
        {
            foreach (var effect in Effects)
            {
                EffectOptions.Add(effect.Item2);
            }
        }

        public void SetEffectOff()
        {
            this.LightParam[0] = 0x09;
        }

        /// <summary>
        /// Writes the color into bytes 4,3,2 in R,G,B order, which is the same layout that
        /// LightColor and SetPrimaryColor use for mode 1.
        /// </summary>
        public void SetEffectStatic(Color c)
        {
            this.LightParam[4] = c.R;
            this.LightParam[3] = c.G;
            this.LightParam[2] = c.B;
            this.LightParam[0] = 0x01;
        }

        public void SetEffectSpiral()
        {
            return;
        }

        public void SetEffectLaser(Color c)
        {
            this.LightParam[0] = 0x03;
        }

        public void SetEffectSurfing(Color c)
        {
            this.LightParam[0] = 0x02;
        }

        public void SetEffectRotate(Color c)
        {
            this.LightParam[0] = 0x07;
        }

        public void SetEffectColorfulCycle(Color c)
        {
            this.LightParam[0] = 0x00;
        }

        public void SetEffectDrifting(Color c)
        {
            this.LightParam[0] = 0x06;
        }

        /// <summary>
        /// Uses bytes 19,18,17 for R,G,B, the same slots as breathing. Mode 8 also enables the
        /// per-key mask, and IsLayoutEnable checks for that mode.
        /// </summary>
        public void SetEffectCustomize(Color c)
        {
            this.LightParam[19] = c.R;
            this.LightParam[18] = c.G;
            this.LightParam[17] = c.B;
            this.LightParam[0] = 0x08;
        }

        public void SetEffectBreathing(Color c)
        {
            this.LightParam[19] = c.R;
            this.LightParam[18] = c.G;
            this.LightParam[17] = c.B;
            this.LightParam[0] = 0x04;
        }

        public void SetEffectFadingTrace(Color c)
        {
            this.LightParam[0] = 0x04;
        }

        /// <summary>
        /// Writes fixed color byte values at fixed offsets in the block; SetEffectStarlight calls
        /// it before setting the mode byte.
        /// </summary>
        protected void SetColorfull()
        {
            this.LightParam[0x02] = 255;
            this.LightParam[0x03] = 0;
            this.LightParam[0x04] = 0;
            this.LightParam[0x14] = 255;
            this.LightParam[0x15] = 255;
            this.LightParam[0x16] = 255;
            this.LightParam[0x18] = 0;
            this.LightParam[0x19] = 255;
            this.LightParam[0x1a] = 0;
            this.LightParam[0x1c] = 0;
            this.LightParam[0x1d] = 0;
            this.LightParam[0x1e] = 255;
            this.LightParam[0x20] = 255;
            this.LightParam[0x21] = 0;
            this.LightParam[0x22] = 255;
            this.LightParam[0x24] = 255;
            this.LightParam[0x25] = 255;
            this.LightParam[0x26] = 0;
            this.LightParam[0x28] = 0;
            this.LightParam[0x29] = 255;
            this.LightParam[0x2a] = 255;
        }

        public void SetEffectBreathingRainbow(Color c)
        {
            this.LightParam[0] = 0x05;
        }

        public void SetEffectStarlight()
        {
            this.SetColorfull();
            this.LightParam[0] = 0x09;
        }

        public void SetEffectStartlightDualColors(Color c, Color c_alt)
        {
            this.LightParam[0] = 0x0a;
        }



        /// <summary>
        /// True only while the current mode maps to "customize", the one effect in which the
        /// per-key selection applies.
        /// </summary>
        internal bool IsLayoutEnable()
        {
            int val = this.GetEffect();
            if (val == GetEffectByName("customize"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// value is an Effects index, not a mode code; one outside 0..9 makes the list indexer
        /// throw before anything is saved or sent. The order matters here: the setter edits
        /// LightParam first, then both colors are saved under this index, then the packet is built
        /// from the updated block.
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt)
        {
            Logger.Trace("lighting {0}", value);

            Lighting.Effects[value].Item3(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Stores the secondary color in bytes 20..22 in R,G,B order, unlike the reversed order
        /// used for the primary slots, and saves it as the alt color of the given effect index.
        /// </summary>
        internal void SetAuxColor(int effect, Color value)
        {
            this.LightParam[20] = value.R;
            this.LightParam[21] = value.G;
            this.LightParam[22] = value.B;
            SaveHistoryAuxColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// effect is an Effects index. The color goes into the byte slots that match that effect;
        /// for any other effect the block is unchanged, but the color is still saved to history and
        /// a packet write is still attempted, which the duplicate check then skips.
        /// </summary>
        internal void SetPrimaryColor(int effect, Color value)
        {
            if (effect == GetEffectByName("static"))
            {
                this.LightParam[4] = value.R;
                this.LightParam[3] = value.G;
                this.LightParam[2] = value.B;
            }
            else if (effect == GetEffectByName("breathing") || effect == GetEffectByName("customize"))
            {
                this.LightParam[19] = value.R;
                this.LightParam[18] = value.G;
                this.LightParam[17] = value.B;
            }
            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// The block is exactly what the reader returns for 53 bytes; the setters and getters index
        /// it directly, up to offset 52.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device, byte light_switch)
        {
            this.LightParam = reader.ReadBytes(53);
            this.Device = device;
            this.KeyMatrix = Matrix;
            this.LightSwitch = light_switch;
        }

        /// <summary>
        /// Linear search by internal key. For an unknown name FirstOrDefault yields a default tuple
        /// that is not in the list, so IndexOf returns -1; for example, "customize" returns 5.
        /// </summary>
        protected static int GetEffectByName(string name)
        {
            var before = Effects.FirstOrDefault(e => e.Item1 == name );
            int result = Lighting.Effects.IndexOf(before);
            return result;
        }
        /// <summary>
        /// Maps the mode code in byte 0 to an Effects index, for example code 1 becomes
        /// GetEffectByName("static"), which is 4. Codes above 9, such as the 0x0a written by
        /// SetEffectStartlightDualColors, return -1.
        /// </summary>
        public int GetEffect()
        {
            switch (this.LightParam[0])
            {
                case 0:
                    return GetEffectByName("colorful_cycle");
                case 1:
                    return GetEffectByName("static");
                case 2:
                    return GetEffectByName("surfing");
                case 3:
                    return GetEffectByName("laser");
                case 4:
                    return GetEffectByName("breathing");
                case 5:
                    return GetEffectByName("breathing_rainbow");
                case 6:
                    return GetEffectByName("drifting");
                case 7:
                    return GetEffectByName("rotate");
                case 8:
                    return GetEffectByName("customize");
                case 9:
                    return GetEffectByName("off");
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Same mapping as the instance GetEffect but for any mode byte, so callers can classify a
        /// block they hold without a Lighting instance.
        /// </summary>
        public static int GetEffect(byte val)
        {
            switch (val)
            {
                case 0:
                    return GetEffectByName("colorful_cycle");
                case 1:
                    return GetEffectByName("static");
                case 2:
                    return GetEffectByName("surfing");
                case 3:
                    return GetEffectByName("laser");
                case 4:
                    return GetEffectByName("breathing");
                case 5:
                    return GetEffectByName("breathing_rainbow");
                case 6:
                    return GetEffectByName("drifting");
                case 7:
                    return GetEffectByName("rotate");
                case 8:
                    return GetEffectByName("customize");
                case 9:
                    return GetEffectByName("off");
                default:
                    return -1;
            }
        }


        /// <summary>
        /// True for the three effects that keep a primary color in the block: static, customize and
        /// breathing.
        /// </summary>
        public bool IsColorEnable()
        {
            int val = this.GetEffect();
            if (val == GetEffectByName("static") ||
                val == GetEffectByName("customize") ||
                val == GetEffectByName("breathing")
                )
            {
                return true;
            }

            return false;
        }

        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// Lists the animated effects whose speed byte matters. Static, customize, colorful_cycle,
        /// off and unknown modes return false.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            int val = this.GetEffect();
            if (val == GetEffectByName("laser") ||
                val == GetEffectByName("drifting") ||
                val == GetEffectByName("breathing") ||
                val == GetEffectByName("breathing_rainbow") ||
                val == GetEffectByName("surfing") ||
                val == GetEffectByName("rotate")
                )
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the primary color as R,G,B from the slot matching the current mode. For any mode
        /// other than static, breathing or customize it returns 0,0,0.
        /// </summary>
        private byte[] LightColor()
        {
            byte[] rgb = new byte[3];
            int _EffectStatic = GetEffectByName("static");

            int mode = this.GetEffect();
            if (mode == _EffectStatic)
            {
                rgb[0] = this.LightParam[4];
                rgb[1] = this.LightParam[3];
                rgb[2] = this.LightParam[2];
            }
            else
            if (mode == GetEffectByName("breathing") || mode == GetEffectByName("customize"))
            {
                rgb[0] = this.LightParam[19];
                rgb[1] = this.LightParam[18];
                rgb[2] = this.LightParam[17];
            }


            return rgb;
        }

        /// <summary>
        /// With init false, a saved history record for this effect index wins. If none exists, the
        /// block's color is used, except that pure black (for example from a mode with no color
        /// slot) is replaced by 215,27,26. With init true the database is not opened and the
        /// block's color is returned, opaque.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            byte[] rgb_kg838 = this.LightColor();

            if (!init)
            {
                using (var liteDb = new LiteDatabase(@ColorHistoryDbPath))
                {
                    var liteCollection = liteDb.GetCollection<ColorHistory>("ColorHistory");

                    var history = liteCollection.FindOne(o => o.Effect == effect);

                    if (history != null)
                    {
                        return history.CreateColor();
                    }
                    else
                    {
                        /// 如果彩哥 黑色 给 默认 红色
                        if (rgb_kg838[0] == 0 && rgb_kg838[1] ==0 && rgb_kg838[2] == 0)
                        {
                            return Color.FromRgb(215, 27, 26);
                        }
                        else
                        {
                            return Color.FromRgb(rgb_kg838[0], rgb_kg838[1], rgb_kg838[2]);
                        }
                    }

                }
            }


            return new Color { R = rgb_kg838[0], G = rgb_kg838[1], B = rgb_kg838[2], A = 0xff };
        }

        /// <summary>
        /// With init false, returns the saved alt color for this effect, or opaque black when no
        /// record exists. With init true it returns the block's primary color, not an alt color.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using (var liteDb = new LiteDatabase(@ColorHistoryDbPath))
                {
                    var liteCollection = liteDb.GetCollection<ColorHistory>("ColorHistory");

                    var history = liteCollection.FindOne(o => o.Effect == effect);

                    if (history != null)
                    {
                        return history.CreateAltColor();
                    }
                }

                return Color.FromRgb(0,0,0);
            }


            byte[] rgb_kg838 = this.LightColor();
            return new Color { R = rgb_kg838[0], G = rgb_kg838[1], B = rgb_kg838[2], A = 0xff };
        }

        /// <summary>
        /// Speed is stored inverted: GetFrequency returns |byte12 - 3|, so a stored 0 reads as 3
        /// and a stored 3 reads as 0.
        /// </summary>
        internal int GetFrequency()
        {
            int val = Math.Abs(this.LightParam[12] - 3);
            return val;
        }


        /// <summary>
        /// Clamps to 0..3 and stores 3 - value. For example, value 1 becomes stored byte 2, which
        /// GetFrequency reads back as 1, and value 7 is clamped to 3 and stored as 0.
        /// </summary>
        internal void SetFrequency(int value)
        {
            if (value < 0)
            {
                value = 0;
            }
            if (value > 3)
            {
                value = 3;
            }
            value = Math.Abs(value - 3);
            byte b = (byte)value;
            this.LightParam[12] = b;
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Reads the same byte 12 that GetFrequency and SetFrequency use, without inversion.
        /// </summary>
        public int GetBrightness()
        {

            return this.LightParam[12];
        }

        /// <summary>
        /// Cycles byte 12 downward and wraps from 0 to 2, so a stored 2 goes 2→1→0→2 and a stored 3
        /// passes through 2. It does not send a packet, so the change reaches the device only on
        /// the next WriteLightingPacket.
        /// </summary>
        internal void ToggleLightingBrightness()
        {

            byte val = this.LightParam[12];
            if (val > 0)
            {
                val--;
            }
            else
            {
                val = 2;
            }
            this.LightParam[12] = val;
        }

        /// <summary>
        /// The bus is resolved from Splat using the device path as the contract. An
        /// ordinal-by-culture compare against the last sent string drops identical packets, so a
        /// setter that leaves LightParam unchanged causes no traffic.
        /// </summary>
        public void WriteLightingPacket(string lighting)
        {
            var bus = Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath);
            if (string.Compare(lighting, this.buffered_lighting_packet) != 0)
            {
                this.buffered_lighting_packet = lighting;
                bus.SendMessage(lighting, "WriteLightingPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        /// <summary>
        /// The mask starts at byte 38, and .NET's BitArray numbers bits least significant first
        /// within each byte, so DeviceOffset 10 means byte 39, bit value 0x04. Only keys bound to a
        /// KBBaseAction are reported. Because the set holds arrays, it deduplicates by reference
        /// and not by content.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            BitArray bitArray = new BitArray(
                LightParam.Skip(38).Take(16).ToArray());
            var set = new HashSet<byte[]>();
            foreach (var key in this.KeyMatrix)
            {
                if (bitArray[key.DeviceOffset] == true)
                {
                    if (key.KeyAction is KBBaseAction action)
                    {
                        /// 返回扫描码
                        set.Add(action.Scancode);
                    }

                }
            }
            return set;
        }

        /// <summary>
        /// Same decoding as the overload above, but over a caller-supplied block and key set, so
        /// another profile's data can be inspected without changing this instance.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam , ISet<KeyPosition> mKeyMatrix)
        {
            BitArray bitArray = new BitArray(
                mLightParam.Skip(38).Take(16).ToArray());
            var set = new HashSet<byte[]>();
            foreach (var key in mKeyMatrix)
            {
                if (bitArray[key.DeviceOffset] == true)
                {
                    if (key.KeyAction is KBBaseAction action)
                    {
                        /// 返回扫描码
                        set.Add(action.Scancode);
                    }

                }
            }
            return set;
        }

        /// <summary>
        /// Builds a fresh 120-bit mask, so any key not in the set is switched off, not kept. Each
        /// action is matched to the key position holding that same action, its bit is set, and
        /// CopyTo writes the 15 resulting bytes into offsets 38..52 before sending.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            BitArray bitArray = new BitArray(120);
            foreach (var k in ligting_on_set)
            {
                var key = this.KeyMatrix.FirstOrDefault(o => o is KeyPosition o1
                && o1.KeyAction is KBBaseAction action
                && action == k.CurrentAction);
                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                bitArray[key.DeviceOffset] = true;
            }
            bitArray.CopyTo(this.LightParam, 38);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Updates LightSwitch as a side effect, then encodes the whole parameter block. Because
        /// the packet is built from LightParam alone, any setter must finish editing the block
        /// before calling this.
        /// </summary>
        public string GetLigthingPacket()
        {
            if (this.GetEffect() == GetEffectByName("off"))
            {
                this.LightSwitch = 0;
            }
            else
            {
                this.LightSwitch = 1;
            }
            return Convert.ToBase64String(this.GetLigthingData());
        }

        /// <summary>
        /// Returns the live array and not a copy, so writes through the result change this object's
        /// state.
        /// </summary>
        public byte[] GetLigthingData()
        {
            return LightParam;
        }

        /// <summary>
        /// Upserts by effect index. A new record gets only the primary RGB and channel 0, leaving
        /// alt fields at their defaults; an existing record keeps its alt color.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var liteDb = new LiteDatabase(@ColorHistoryDbPath))
            {
                var liteCollection = liteDb.GetCollection<ColorHistory>("ColorHistory");

                var history = liteCollection.FindOne(o => o.Effect == effect);

                if (history == null)
                {
                    liteCollection.Insert(new ColorHistory { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0 });
                }
                else
                {
                    history.R = c.R;
                    history.G = c.G;
                    history.B = c.B;
                    liteCollection.Update(history);
                }
            }
        }

        /// <summary>
        /// Mirror of SaveHistoryPrimaryColor for the alt RGB fields. A new record leaves the
        /// primary fields at their defaults, which GetColor would then return in place of the block
        /// color.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var liteDb = new LiteDatabase(@ColorHistoryDbPath))
            {
                var liteCollection = liteDb.GetCollection<ColorHistory>("ColorHistory");

                var history = liteCollection.FindOne(o => o.Effect == effect);

                if (history == null)
                {
                    liteCollection.Insert(new ColorHistory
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
                    history.RAlt = c_alt.R;
                    history.GAlt = c_alt.G;
                    history.BAlt = c_alt.B;
                    liteCollection.Update(history);
                }
            }
        }


        /// <summary>
        /// Writes both colors in one upsert, so after SetLightingEffect the record for that effect
        /// index holds exactly the colors passed in, replacing any earlier ones.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var liteDb = new LiteDatabase(@ColorHistoryDbPath))
            {
                var liteCollection = liteDb.GetCollection<ColorHistory>("ColorHistory");

                var history = liteCollection.FindOne(o => o.Effect == effect);

                if (history == null)
                {
                    liteCollection.Insert(new ColorHistory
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
                    history.R = c.R;
                    history.G = c.G;
                    history.B = c.B;
                    history.RAlt = c_alt.R;
                    history.GAlt = c_alt.G;
                    history.BAlt = c_alt.B;
                    liteCollection.Update(history);
                }
            }
        }

    }
}
