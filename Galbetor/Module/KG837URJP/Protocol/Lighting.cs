/*
 * Holds a keyboard's 64-byte lighting parameter block, edits it through effect, colour, speed,
 * brightness and per-key mask methods, and sends it base64-encoded over a ReactiveUI message bus.
 * The constructor reads the block from a binary reader. Each public Set* entry point changes bytes
 * in LightParam, then passes GetLigthingPacket to WriteLightingPacket, which stamps header bytes
 * and skips a packet identical to the last one sent. The static Effects list pairs each effect
 * name with a setter, and its order defines the integer effect index shared by the UI, GetEffect
 * and the colour history. Colours chosen per effect are kept in a LiteDB file, one ColorHistory
 * record per effect index.
 */
using LiteDB;
using Galbetor.Service;
using Galbetor.Utility;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using NLog;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media;
using Legion.Haller;

namespace Galbetor.Module.KG837URJP.Protocol
{
    public class Lighting
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The position of each entry is the effect index used everywhere else: surfing is 0,
        /// static is 4 and off is 11. Reordering the entries changes what SetLightingEffect applies
        /// and which stored ColorHistory records match. Each lambda takes the instance, a primary
        /// colour and an alternate colour, and none of them reads the alternate colour.
        /// </summary>
        private static List<(string name, string title, Action<Lighting, Color, Color> apply)> Effects { get; } =
            new List<(string, string, Action<Lighting, Color, Color>)>
            {
                ("surfing", Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (l, c, c_alt) => l.SetEffectSurfing(c)),
                ("drifting", Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (l, c, c_alt) => l.SetEffectDrifting(c)),
                ("breathing_rainbow", Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"),
                    (l, c, c_alt) => l.SetEffectBreathingRainbow(c)),
                ("breathing", Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (l, c, c_alt) => l.SetEffectBreathing(c)),
                ("static", Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (l, c, c_alt) => l.SetEffectStatic(c)),
                ("customize", Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (l, c, c_alt) => l.SetEffectCustomize(c)),
                ("fading_trace", Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"), (l, c, c_alt) => l.SetEffectFadingTrace(c)),
                ("laser", Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (l, c, c_alt) => l.SetEffectLaser(c)),
                ("key_linkage", Internationalization.FindString("sytemex.Keyboard.Lighting.KeyLinkage"), (l, c, c_alt) => l.SetEffectKeyLinkage(c)),
                ("rotate", Internationalization.FindString("sytemex.Keyboard.Lighting.Rotate"), (l, c, c_alt) => l.SetEffectRotate(c)),
                ("colorful_cycle", Internationalization.FindString("sytemex.Keyboard.Lighting.ColorfulCycle"), (l, c, c_alt) => l.SetEffectColorfulCycle(c)),
                ("off", Internationalization.FindString("Legion.Mouse.Lighting.Off") , (l, c, c_alt) => l.SetEffectOff()),
        };

        /// <summary>
        /// Fills EffectOptions with the titles in the same order as Effects, so an index picked
        /// from EffectOptions can be passed straight to SetLightingEffect.
        /// </summary>
        static Lighting()
        {
            foreach (var effect in Effects)
            {
                EffectOptions.Add(effect.title);
            }
        }

        /// <summary>
        /// Byte 2 holds the effect mode code that GetEffect reads back. The "off" setter changes
        /// only that byte, so the colour bytes keep their previous values.
        /// </summary>
        public void SetEffectOff() { LightParam[2] = 0x00; }
        /// <summary>
        /// Like the other single-colour setters, copies the colour into bytes 16 to 18 and writes a
        /// mode code into byte 2. It sends nothing; the caller must write the packet.
        /// </summary>
        public void SetEffectStatic(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x05;
        }
        /// <summary>
        /// Fills the colour slots with the fixed palette from SetColorfull, then sets mode 0x02.
        /// GetEffect reports mode 0x02 as surfing.
        /// </summary>
        public void SetEffectSpiral()
        {
            SetColorfull();
            LightParam[2] = 0x02;
        }
        public void SetEffectLaser(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x08;
        }
        public void SetEffectSurfing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x02;
        }
        public void SetEffectRotate(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x0A;
        }
        public void SetEffectColorfulCycle(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x0B;
        }

        public void SetEffectDrifting(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x01;
        }
        public void SetEffectFadingTrace(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x07;
        }
        public void SetEffectCustomize(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x06;
        }
        public void SetEffectBreathing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x04;
        }
        public void SetEffectKeyLinkage(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x09;
        }
        /// <summary>
        /// Writes a fixed primary colour into bytes 16 to 18 without touching the mode byte.
        /// </summary>
        protected void SetDefaultPrimaryColor()
        {
            LightParam[16] = 0x25;
            LightParam[17] = 0x7E;
            LightParam[18] = 0xEF;
        }
        protected void SetDefaultAuxColor()
        {
            LightParam[20] = 0xFF;
            LightParam[21] = 0xFF;
            LightParam[22] = 0xFF;
        }
        /// <summary>
        /// Writes seven RGB triples into the colour slots that start at bytes 16, 20, 24, 28, 32,
        /// 36 and 40. Each slot is four bytes wide, and its fourth byte is left unchanged.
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

        public void SetEffectBreathingRainbow(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[2] = 0x03;
        }
        /// <summary>
        /// Uses the SetColorfull palette with mode 0x09. GetEffect reports mode 0x09 as
        /// key_linkage.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            LightParam[2] = 0x09;
        }
    

        /// <summary>
        /// Sets both the primary colour (bytes 16 to 18) and the auxiliary colour (bytes 20 to 22),
        /// then sets mode 0x0A.
        /// </summary>
        public void SetEffectStartlightDualColors(Color c, Color c_alt)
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
        /// LiteDB file holding one ColorHistory record per effect index. The Save* methods write
        /// it, and GetColor and GetColorAlt read it.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG837URJP_color.db");
        /// <summary>
        /// Copied into byte 5 each time GetLigthingData builds a packet. The constructor
        /// initialises it from byte 5, and every Set* entry point overwrites it from its argument.
        /// </summary>
        public bool UsbBackLight;
        /// <summary>
        /// Layout used in this class: byte 0 is 0x14, byte 1 is 1, byte 2 is the mode, byte 3 is
        /// brightness, byte 4 is frequency and byte 5 is the USB backlight flag. Bytes 16 to 42 are
        /// colour slots, and bytes 48 to 63 are a 128-bit per-key mask.
        /// </summary>
        public byte[] LightParam;
        public ISet<KeyPosition> KeyMatrix;
        private readonly PrimitiveDevice Device;
        public static List<string> EffectOptions { get; } = new List<string>();
        /// <summary>
        /// True only when the current mode maps to the "customize" entry, which is mode 0x06.
        /// </summary>
        internal bool IsLayoutEnable()
        {
            if (GetEffect() == GetEffectByName("customize"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The value argument is an index into Effects, so anything outside 0 to 11 makes the list
        /// indexer throw before any state changes. The colours are applied first, then stored in
        /// the history, then sent. Both colours are stored even though every effect setter uses
        /// only the primary one.
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            Logger.Trace("lighting {0}", value);
            Effects[value].apply(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Changes only the auxiliary colour bytes and the history record for the given effect
        /// index, without changing the mode.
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
        /// The reader must supply at least 64 bytes, because later methods index up to byte 63.
        /// Byte 5 equal to 1 means USB backlight on; any other value means off.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);

            Device = device;
            KeyMatrix = Matrix;
            if (LightParam[5] == 0x01)
            {
                UsbBackLight = true;
            }
            else
            {
                UsbBackLight = false;
            }
        }

        /// <summary>
        /// Finds the list position of the entry with the given name. If no entry matches,
        /// FirstOrDefault yields a default tuple that is not in the list, so the result is -1.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var item=Lighting.Effects.Where(e => e.name == name).FirstOrDefault();
            return Lighting.Effects.IndexOf(item);
        }
        /// <summary>
        /// Maps the mode byte back to an Effects index. For example, byte 2 = 0x05 gives
        /// GetEffectByName("static"), which is 4. Unknown mode bytes give -1, which none of the
        /// Is*Enable checks match.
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
            };

        }
        /// <summary>
        /// True for static, fading_trace, customize and breathing. For any other effect, no primary
        /// colour choice is offered.
        /// </summary>
        public bool IsColorEnable()
        {
            //static
            if (GetEffect() == GetEffectByName("static"))
            {
                return true;
            }
            //fading_trace 
            if (GetEffect() == GetEffectByName("fading_trace"))
            {
                return true;
            }
            //customize
            if (GetEffect() == GetEffectByName("customize"))
            {
                return true;
            }

            //breathing         
            if (GetEffect() == GetEffectByName("breathing"))
            {
                return true;
            }


            return false;
        }
        /// <summary>
        /// Always false, so the alternate colour is never reported as editable.
        /// </summary>
        public bool IsColorAltEnable()
        {
            return false;
        }
        /// <summary>
        /// True for laser, drifting, breathing, breathing_rainbow, surfing and rotate.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            //laser
            if (GetEffect() == GetEffectByName("laser"))
            {
                return true;
            }
            //drifting
            if (GetEffect() == GetEffectByName("drifting"))
            {
                return true;
            }
            //breathing
            if (GetEffect() == GetEffectByName("breathing"))
            {
                return true;
            }
            //breathing_rainbow
            if (GetEffect() == GetEffectByName("breathing_rainbow"))
            {
                return true;
            }
            //surfing
            if (GetEffect() == GetEffectByName("surfing"))
            {
                return true;
            }
            //rotate
            if (GetEffect() == GetEffectByName("rotate"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With init set, returns the colour in bytes 16 to 18 as an opaque Color. Otherwise the
        /// stored history record for the effect takes priority. Without a record, the device bytes
        /// are used, unless all three are zero, in which case a fixed fallback colour is returned.
        /// For example, with no record and bytes 0, 0, 0, the result is RGB 215, 27, 26.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var c = col.FindOne(o => o.Effect == effect);
                    if (c != null)
                    {
                        return c.CreateColor();
                    }
                    if (LightParam[16] == 0x00 && LightParam[17] == 0x00 && LightParam[18] == 0x00)
                    {
                        return Color.FromRgb(215, 27, 26);
                    }
                    return Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                }

            }
            else
            {
                return new Color() { R = LightParam[16], G = LightParam[17], B = LightParam[18], A = 255 };
            }

        }


        /// <summary>
        /// With init set, returns the auxiliary bytes 20 to 22. Otherwise returns the stored
        /// alternate colour for the effect, or opaque RGB 0, 0, 0 when no record exists.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {

            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var c = col.FindOne(o => o.Effect == effect);
                    if (c != null)
                    {
                        return c.CreateAltColor();
                    }
                    return Color.FromRgb(0x00, 0x00, 0x00);
                }
            }
            else
            {
                return new Color() { R = LightParam[20], G = LightParam[21], B = LightParam[22], A = 255 };
            }
        }

        internal int GetFrequency()
        {
            return LightParam[4];
        }

        /// <summary>
        /// Clamps the value to 0 to 3 before storing it in byte 4. For example, 5 becomes 3 and -2
        /// becomes 0.
        /// </summary>
        internal void SetFrequency(int value, bool isUsbBackLight)
        {
            UsbBackLight = isUsbBackLight;
            if (value < 0) value = 0;
            if (value > 3) value = 3;

            byte data = (byte)value;
            LightParam[4] = data;
            WriteLightingPacket(GetLigthingPacket());
        }
        public int GetBrightness()
        {
            return LightParam[3];
        }

        /// <summary>
        /// Steps brightness down one level per call and wraps from 0 back to 2, giving the cycle 2,
        /// 1, 0, 2. A value above 2 first counts down from where it is. No packet is sent here.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            byte data = LightParam[3];
            if (data > 0)
            {
                data--;
            }
            else
            {
                data = 2;
            }
            LightParam[3] = data;
        }

        /// <summary>
        /// Base64 text of the last packet handed to the message bus. It starts as null, so the
        /// first packet always differs and is sent.
        /// </summary>
        protected string buffered_lighting_packet;
        /// <summary>
        /// Sends the packet only when its text differs from the last one sent, so repeating the
        /// same setting produces no bus traffic. The MessageBus is resolved from Splat using the
        /// device path as the contract. The message itself is sent under the "WriteLightingPacket"
        /// contract.
        /// </summary>
        public void WriteLightingPacket(string lighting)
        {
            if (String.Compare(lighting, this.buffered_lighting_packet) != 0)
            {
                this.buffered_lighting_packet = lighting;
                Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        /// <summary>
        /// Reads bytes 48 to 63 as 128 bits, with bit n taken from byte n/8 starting at its lowest
        /// bit. Each key whose DeviceOffset bit is set and whose action is a KBBaseAction
        /// contributes its Scancode. The set compares arrays by reference, so equal scancodes held
        /// in different arrays both stay.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            var Brush = new BitArray(LightParam.Skip(48).Take(16).ToArray());

            HashSet<byte[]> ChangedKeys = new HashSet<byte[]>();

            foreach (var key in KeyMatrix)
            {
                if (Brush[key.DeviceOffset])
                {

                    if (key.KeyAction is KBBaseAction kB)
                    {
                        ChangedKeys.Add(kB.Scancode);
                    }
                }
            }
            return ChangedKeys;
        }
        /// <summary>
        /// Same mask decoding as the overload above, but on a caller-supplied parameter block and
        /// key set instead of this instance's fields.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, ISet<KeyPosition> mKeyMatrix)
        {
            var Brush = new BitArray(mLightParam.Skip(48).Take(16).ToArray());

            HashSet<byte[]> ChangedKeys = new HashSet<byte[]>();

            foreach (var key in mKeyMatrix)
            {
                if (Brush[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction kB)

                    {
                        ChangedKeys.Add(kB.Scancode);
                    }
                }
            }
            return ChangedKeys;
        }

        /// <summary>
        /// Builds a fresh 128-bit mask in which only the given keys are set, so every key not in
        /// the set is cleared. A key is matched to a KeyMatrix entry by comparing its current
        /// KBBaseAction with the entry's KeyAction.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {

            BitArray Brush = new BitArray(128);

            foreach (var k in ligting_on_set)
            {
                var key = KeyMatrix.FirstOrDefault(o => { if (o != null) { if (k.CurrentAction is KBBaseAction action) { return o.KeyAction == action; } } return false; });

                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                Brush.Set(key.DeviceOffset, true);
            }


            // Copying the 128 bits writes exactly the 16 bytes from 48 to 63, again with the
            // lowest bit of each byte first.
            Brush.CopyTo(LightParam, 48);

            WriteLightingPacket(GetLigthingPacket());
        }

        public string GetLigthingPacket()
        {
            return System.Convert.ToBase64String(GetLigthingData());
        }
        /// <summary>
        /// Stamps the header bytes 0 and 1 and the USB backlight flag into LightParam, then returns
        /// the field array itself rather than a copy.
        /// </summary>
        public byte[] GetLigthingData()
        {
            LightParam[0] = 0x014;
            LightParam[1] = 1;
            if (UsbBackLight)
            {
                LightParam[5] = 1;
            }
            else
            {
                LightParam[5] = 0;
            }

            return LightParam;
        }




        /// <summary>
        /// Updates or creates the record for this effect index. A newly created record gets only
        /// the primary colour, and its alternate colour fields keep their defaults.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var color = col.FindOne(o => o.Effect == effect);
                if (color == null)
                {
                    col.Insert(new ColorHistory()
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
                    color.R = c.R;
                    color.G = c.G;
                    color.B = c.B;
                    col.Update(color);
                }
            }
        }
        /// <summary>
        /// The counterpart of SaveHistoryPrimaryColor for the alternate colour fields. A newly
        /// created record gets only RAlt, GAlt and BAlt set.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var color = col.FindOne(o => o.Effect == effect);
                if (color == null)
                {
                    col.Insert(new ColorHistory()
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
                    color.RAlt = c_alt.R;
                    color.GAlt = c_alt.G;
                    color.BAlt = c_alt.B;
                    col.Update(color);
                }
            }
        }
        /// <summary>
        /// Writes both colours into the effect's record in one call, creating the record when the
        /// FindOne lookup by Effect returns null.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var color = col.FindOne(o => o.Effect == effect);
                if (color == null)
                {
                    col.Insert(new ColorHistory()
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
                    color.R = c.R;
                    color.G = c.G;
                    color.B = c.B;

                    color.RAlt = c_alt.R;
                    color.GAlt = c_alt.G;
                    color.BAlt = c_alt.B;
                    col.Update(color);
                }
            }
        }
    }
}
