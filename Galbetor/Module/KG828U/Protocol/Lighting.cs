/*
 * Keeps one profile's 64-byte lighting block and changes it in place as the user picks effects,
 * colors, speed or per-key selections. Each change is pushed to the device as a Base64 string over
 * the MessageBus registered for the device path. Effects is the single table that ties together
 * three things: an effect's position in the list, its localized option text, and the setter that
 * writes its mode byte at [1] and its colors. GetEffect maps the mode byte back to that position.
 * The picked colors are stored per effect position in a LiteDB file, so GetColor and GetColorAlt
 * can restore them later.
 */
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using LiteDB;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections;
using Legion.Haller;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace Galbetor.Module.KG828U.Protocol
{
    public class Lighting
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read from the profile stream by the constructor, and written back as-is by
        /// Profile.GetRawPacket. Layout used here: [1] mode, [2] brightness, [3] frequency,
        /// [16..18] primary RGB, [20..22] aux RGB, [24..42] further RGB triples, [48..62] per-key
        /// on/off bitmask.
        /// </summary>
        public byte[] LightParam;
        /// <summary>
        /// Key positions whose DeviceOffset is a bit index into the bitmask at LightParam[48..62].
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        /// <summary>
        /// The list position of an entry is the effect number used everywhere else: by
        /// SetLightingEffect, by GetEffect's result, and as the ColorHistory key. Reordering
        /// entries therefore changes which stored colors belong to which effect. Only "breathing"
        /// uses c_alt, and "off" ignores both colors.
        /// </summary>
        private static List<(string reg_key, string name, Action<Lighting, Color, Color> action)> Effects { get; }
            = new List<(string, string, Action<Lighting, Color, Color>)> {
                ("surfing",
                    Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectSurfing(c)
                ),
                ("drifting",
                    Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectDrifting(c)
                ),
                ("breathing_rainbow",
                    Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectBreathingRainbow(c)
                ),
                ("breathing",
                    Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectBreathing(c,c_alt)
                ),
                ("static",
                    Internationalization.FindString("Legion.Keyboard.Lighting.Static"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectStatic(c)
                ),
                ("customize",
                    Internationalization.FindString("Legion.Keyboard.Lighting.Customize"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectCustomize(c)
                ),
                ("fading_trace",
                    Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectFadingTrace(c)
                ),
                ("laser",
                    Internationalization.FindString("Legion.Keyboard.Lighting.Laser"),
                    (Lighting l,Color c, Color c_alt)=> 
                        l.SetEffectLaser(c)
                ),
                ("off",
                    Internationalization.FindString("Legion.Mouse.Lighting.Off"),
                    (Lighting l,Color c, Color c_alt)=>
                        l.SetEffectOff()
                )
            };
        /// <summary>
        /// Filled in Effects order, so an index picked from these option names can be passed
        /// straight to SetLightingEffect.
        /// </summary>
        public static List<string> EffectOptions { get; } = new List<string>();

        /// <summary>
        /// Static field initializers run before this body, so Effects is already built when it is
        /// copied here.
        /// </summary>
        static Lighting()
        {
            foreach (var effect in Effects)
            {
                EffectOptions.Add(effect.name);
            }
        }

        /// <summary>
        /// Only the mode byte changes, so the color bytes are kept for the next effect and for
        /// GetColor with init.
        /// </summary>
        public void SetEffectOff()
        {
            // [0] => Device Type
            // [1] => Lighting Type
            // [2] => Lighting Mode
            // [3] => Frequency
            LightParam[1] = 0x00;
        }
        public void SetEffectStatic(Color c)
        {
            // [16] => Primary Color R
            // [17] => Primary Color G
            // [18] => Primary Color B
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x01;
        }
        /// <summary>
        /// Mode 0x02 is the same byte that customize writes, so GetEffect reports this as
        /// "customize". It has no entry in Effects.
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
        /// This is the only mode for which IsLayoutEnable is true, which is what the per-key
        /// bitmask at [48..62] is edited for.
        /// </summary>
        public void SetEffectCustomize(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x02;
        }
        /// <summary>
        /// The only listed effect that also writes the aux color, at [20..22].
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
        /// <summary>
        /// These helpers fill fixed colors but leave the mode byte unchanged.
        /// </summary>
        protected void SetDefaultPrimaryColor()
        {
            LightParam[16] = 0x25;
            LightParam[17] = 0x7e;
            LightParam[18] = 0xef;
        }
        protected void SetDefaultAuxColor()
        {
            LightParam[20] = 0xff;
            LightParam[21] = 0xff;
            LightParam[22] = 0xff;
        }
        /// <summary>
        /// Fills primary, aux and five more RGB triples at a 4-byte stride (24, 28, 32, 36, 40).
        /// The fourth byte of each slot is left untouched.
        /// </summary>
        protected void SetColorfull()
        {
            // Primary Color
            LightParam[16] = 0xff;
            LightParam[17] = 0x00;
            LightParam[18] = 0x00;

            // Aux Color
            LightParam[20] = 0xff;
            LightParam[21] = 0xff;
            LightParam[22] = 0xff;

            // Starlight A
            LightParam[24] = 0x00;
            LightParam[25] = 0xff;
            LightParam[26] = 0x00;

            LightParam[28] = 0x00;
            LightParam[29] = 0x00;
            LightParam[30] = 0xff;

            LightParam[32] = 0xff;
            LightParam[33] = 0x00;
            LightParam[34] = 0xff;

            // Strarlight B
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

            LightParam[1] = 0x04;
        }
        /// <summary>
        /// GetEffect has no case for 0x09 or 0x0a, so after this call or the dual-color one below
        /// it returns -1.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            LightParam[1] = 0x09;
        }
        public void SetEffectStartlightDualColors(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;

            LightParam[1] = 0x0a;
        }

        internal bool IsLayoutEnable()
        {
            if (GetEffect() is var effect && effect == GetEffectByName("customize"))
                return true;
            else
                return false;
        }
        /// <summary>
        /// value indexes Effects directly; a value outside 0..8 throws ArgumentOutOfRangeException
        /// before anything is written. Both colors are saved even for effects that ignore them. The
        /// packet is built only after the setter has changed LightParam. Example: value 4 selects
        /// "static", which sets [1]=0x01 and RGB at [16..18].
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt)
        {
            Logger.Trace("lighting {0}", value);
            Effects[value].action(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// The bytes are written whatever the current mode is. effect only picks the history record
        /// to update.
        /// </summary>
        internal void SetAuxColor(int effect, Color value)
        {
            // apply
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;
            SaveHistoryAuxColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        internal void SetPrimaryColor(int effect, Color value)
        {
            // apply
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;
            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Each read or save opens and disposes its own LiteDatabase on this file.
        /// </summary>
        protected string ColorHistoryDbPath = Utility.CommonPath
            .GetFilePath("legion_user_KG828U_color.db", null);

        /// <summary>
        /// If the stream has fewer than 64 bytes left, ReadBytes returns a shorter array, and later
        /// index writes throw IndexOutOfRangeException. The reader is left just past this block for
        /// the caller's next read.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, Service.PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);
            Device = device;
            KeyMatrix = Matrix;
        }

        /// <summary>
        /// When no entry matches, FirstOrDefault yields a default tuple that equals no entry, so
        /// IndexOf returns -1.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var check_point = Effects.Where(e => e.reg_key == name).FirstOrDefault();
            return Effects.IndexOf(check_point);
        }
        /// <summary>
        /// Unknown mode bytes (0x09 and above) give -1, which also becomes the effect key for
        /// history lookups.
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
        /// True for static, fading_trace, customize and breathing. Each test calls GetEffect again,
        /// which reads the current mode byte.
        /// </summary>
        public bool IsColorEnable()
        {
            if (GetEffect() is var effect && effect == GetEffectByName("static"))
                return true;
            if (GetEffect() is var effect2 && effect2 == GetEffectByName("fading_trace"))
                return true;
            if (GetEffect() is var effect3 && effect3 == GetEffectByName("customize"))
                return true;
            if (GetEffect() is var effect4 && effect4 == GetEffectByName("breathing"))
                return true;
            return false;
        }

        public bool IsColorAltEnable()
        {
            return false;
        }


        /// <summary>
        /// Effects not listed here, such as static, customize and off, report no speed setting.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            if (GetEffect() is var effect && effect == GetEffectByName("laser"))
                return true;
            if (GetEffect() is var effect2 && effect2 == GetEffectByName("drifting"))
                return true;
            if (GetEffect() is var effect3 && effect3 == GetEffectByName("fading_trace"))
                return true;
            if (GetEffect() is var effect4 && effect4 == GetEffectByName("breathing"))
                return true;
            if (GetEffect() is var effect5 && effect5 == GetEffectByName("breathing_rainbow"))
                return true;
            if (GetEffect() is var effect6 && effect6 == GetEffectByName("surfing"))
                return true;
            return false;
        }

        /// <summary>
        /// With init, returns the live primary bytes with full alpha. Otherwise a stored history
        /// record for this effect index wins. Without one, all-zero primary bytes fall back to
        /// 0xd71b1a; any other bytes are returned as they are.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            if (!init)
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var collection = db.GetCollection<ColorHistory>();
                    var result = collection.FindOne(x => x.Effect == effect);
                    if (result != null)
                    {
                        return result.CreateColor();
                    }
                    else
                    {
                        if (LightParam[16] == 0 && LightParam[17] == 0 && LightParam[18] == 0)
                            return Color.FromRgb(0xd7, 0x1b, 0x1a);
                        else
                            return Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                    }
                }
            else
                return new Color { R = LightParam[16], G = LightParam[17], B = LightParam[18], A = 0xff };
        }

        /// <summary>
        /// Unlike GetColor, a missing history record gives black rather than the live aux bytes at
        /// [20..22].
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var collection = db.GetCollection<ColorHistory>();
                    var result = collection.FindOne(x => x.Effect == effect);
                    if (result != null)
                        return result.CreateAltColor();
                    else
                        return Color.FromRgb(0x00, 0x00, 0x00);
                }
            else
                return new Color { R = LightParam[20], G = LightParam[21], B = LightParam[22], A = 0xff };
        }

        internal int GetFrequency()
        {
            return LightParam[3];
        }
        /// <summary>
        /// Clamped to 0..3 before the byte cast: 7 becomes 3 and -2 becomes 0. No color history is
        /// saved.
        /// </summary>
        internal void SetFrequency(int value)
        {
            if (value < 0) { value = 0; }
            if (value > 3) { value = 3; }
            var temp = (byte)value;

            LightParam[3] = temp;

            // apply
            WriteLightingPacket(GetLigthingPacket());
        }
        public int GetBrightness()
        {
            return LightParam[2];
        }
        /// <summary>
        /// Cycles 2→1→0→2; a start value above 2 just steps down by one. Nothing is sent here, so
        /// the new byte reaches the device only when a later packet is built from LightParam.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            byte temp = LightParam[2];
            if (temp > 0)
                temp--;
            else
                temp = 0x02;
            LightParam[2] = temp;
        }

        /// <summary>
        /// Skips sending when the string equals the last one sent. buffered_lighting_packet starts
        /// as null, so the first call always sends.
        /// </summary>
        protected void WriteLightingPacket(string lighting)
        {
            if (string.Compare(lighting, buffered_lighting_packet) != 0)
            {
                // Write lighting packet to MessageBus
                buffered_lighting_packet = lighting;
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }
        /// <summary>
        /// The 15 bytes at [48..62] give 120 bits, LSB first within each byte. DeviceOffset 10 maps
        /// to byte 49, bit 2. An offset of 120 or more throws ArgumentOutOfRangeException.
        /// HashSet&lt;byte[]&gt; compares by reference, so scancode arrays are not merged by
        /// content.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            var selected = new BitArray(
                LightParam.Skip(48).Take(15)
                .ToArray());
            var keys = new HashSet<byte[]>();
            foreach (var key in KeyMatrix)
            {
                if (selected[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction action)
                        keys.Add(action.Scancode);
                }
            }
            return keys;
        }

        /// <summary>
        /// Same lookup as above but on the given block and matrix, leaving this instance's state
        /// unread.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, ISet<KeyPosition> mKeyMatrix)
        {
            var selected = new BitArray(
                mLightParam.Skip(48).Take(15)
                .ToArray());
            var keys = new HashSet<byte[]>();
            foreach (var key in mKeyMatrix)
            {
                if (selected[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction action)
                        keys.Add(action.Scancode);
                }
            }
            return keys;
        }

        /// <summary>
        /// Starts from an all-clear 120-bit array, so any key not in the set is switched off. The
        /// mode byte is not changed.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            // for light some keys by BitArray
            var selected = new BitArray(15 * 8);
            foreach (var k in ligting_on_set)
            {
                // lookup keyposition by keyaction
                var s_key = KeyMatrix.FirstOrDefault(o =>
                {
                    if (o is var p && p != null)
                        if (k.CurrentAction is KBBaseAction key)
                            return (object)p.KeyAction == key;
                    return false;
                });
                Logger.Trace("Selected index = {0} , and key name = {1}", s_key.DeviceOffset, k.CurrentAction.Name);
                selected.Set((int)s_key.DeviceOffset, true);
            }
            // Writes exactly 15 bytes into [48..62].
            selected.CopyTo(LightParam, 48);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Encodes all 64 bytes; the resulting string is also what WriteLightingPacket compares
        /// against.
        /// </summary>
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(LightParam);
        }

        /// <summary>
        /// A new record gets only the primary color, with the alt fields at their defaults. An
        /// update keeps the stored alt color.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var collection = db.GetCollection<ColorHistory>();
                var result = collection.FindOne(x => x.Effect == effect);
                if (result == null)
                {
                    collection.Insert(new ColorHistory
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
                    result.R = c.R;
                    result.G = c.G;
                    result.B = c.B;
                    collection.Update(result);
                }
            }
        }
        /// <summary>
        /// A new record gets only the aux color. An update keeps the stored primary color.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var collection = db.GetCollection<ColorHistory>();
                var result = collection.FindOne(x => x.Effect == effect);
                if (result == null)
                {
                    collection.Insert(new ColorHistory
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
                    result.RAlt = c_alt.R;
                    result.GAlt = c_alt.G;
                    result.BAlt = c_alt.B;
                    collection.Update(result);
                }
            }
        }
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var collection = db.GetCollection<ColorHistory>();
                var result = collection.FindOne(x => x.Effect == effect);
                if (result == null)
                {
                    collection.Insert(new ColorHistory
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
                    result.R = c.R;
                    result.G = c.G;
                    result.B = c.B;
                    result.RAlt = c_alt.R;
                    result.GAlt = c_alt.G;
                    result.BAlt = c_alt.B;
                    collection.Update(result);
                }
            }
        }
        /// <summary>
        /// Its DevicePath selects which MessageBus receives lighting packets.
        /// </summary>
        private readonly Service.PrimitiveDevice Device;
        /// <summary>
        /// Holds the last packet sent; it is cleared only by constructing a new instance.
        /// </summary>
        protected string buffered_lighting_packet = null;
    }
}
