/*
 * Keeps a 64-byte lighting block for one profile and edits it in place. Byte 1 selects the effect
 * mode, byte 2 is brightness, byte 3 is frequency, bytes 16–18 hold the primary colour, bytes
 * 20–22 the auxiliary colour, and bytes 48–62 a per-key selection bitmask. The static Effects
 * table gives each effect an index, and GetEffect maps the mode byte back to that index by name.
 * The internal setters change the block, then send all of it as Base64 over the device's message
 * bus, skipping a send when it matches the previous one. SetLightingEffect, SetPrimaryColor and
 * SetAuxColor also store the chosen colours per effect index in a LiteDB file.
 */
using LiteDB;
using NLog;
using ReactiveUI;using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using static Galbetor.Service.PrimitiveDevice;
using Galbetor.UI.KeyLayout;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using System.IO;
using Galbetor.UI;
using Galbetor.UI.Macro;
using Galbetor.Utility;

namespace Galbetor.Module.KG829URJP.Protocol
{
    public class Lighting
    {
        static private readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Profile.GetRawPacket writes this same array back out, so any edit made here is also part
        /// of the profile bytes. GetLigthingPacket always encodes the array as a whole.
        /// </summary>
        public byte[] LightParam;
        /// <summary>
        /// Each key's DeviceOffset is a bit position in the selection mask at bytes 48–62.
        /// SetCustomLightingOfSelectedKey finds a key by comparing KeyAction references.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        readonly private PrimitiveDevice Device;
        /// <summary>
        /// Each entry is (internal name, localized label, setter). The position in this list is the
        /// effect id that SetLightingEffect takes and that ColorHistory.Effect stores. Reordering
        /// entries therefore changes which saved colours and which UI option belong to which
        /// effect. Every setter gets both colours, but only breathing uses the second.
        /// </summary>
        static List<(string, string, Action<Lighting, Color, Color>)> Effects { get; } = new List<(string, string, Action<Lighting, Color, Color>)> {
            ("surfing", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectSurfing(c); } ),
            ("drifting", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (Lighting l, Color c, Color c_alt) => { l.SetEffectDrifting(c); } ),            
            ("breathing_rainbow", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathingRainbow(c); } ),
            ("breathing", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathing(c, c_alt); } ),            
            ("static", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (Lighting l, Color c, Color c_alt) => { l.SetEffectStatic(c); } ),
            ("customize", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (Lighting l, Color c, Color c_alt) => { l.SetEffectCustomize(c); } ),
            ("fading_trace", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"), (Lighting l, Color c, Color c_alt) => { l.SetEffectFadingTrace(c); } ),
            ("laser", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (Lighting l, Color c, Color c_alt) => { l.SetEffectLaser(c); } ),
            ("off", Legion.Haller.Internationalization.FindString("Legion.Mouse.Lighting.Off"), (Lighting l, Color c, Color c_alt) => { l.SetEffectOff(); } ),
        };

        /// <summary>
        /// The static constructor fills this list with the labels in Effects order, so option i
        /// matches Effects[i].
        /// </summary>
        public static List<string> EffectOptions { get; } = new List<string>();
        

        public void SetEffectOff()
        {
            // Only the mode byte changes. The colour bytes keep their last values and come back if
            // another mode is set.
            LightParam[1] = 0;
        }
        public void SetEffectStatic(Color c)
        {
            // Only R, G and B are stored and alpha is dropped. The mode byte is written after the
            // colour, and the same pattern repeats in the other single-colour setters.
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 1;
        }
      
        public void SetEffectSpiral()
        {
            // Loads the fixed palette into the colour slots, then writes mode 2.
            // SetEffectCustomize writes the same mode value, so GetEffect reports both as
            // customize.
            SetColorfull();
            LightParam[1] = 2;
        }

        public void SetEffectLaser(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 8;
        }

        public void SetEffectSurfing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 5;
        }
        public void SetEffectDrifting(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 6;
        }
        public void SetEffectFadingTrace(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 7;
        }

        public void SetEffectCustomize(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            // Mode 2 is what IsLayoutEnable looks for, through GetEffect, before per-key selection
            // is offered.
            LightParam[1] = 2;
        }

        public void SetEffectBreathing(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            // The second colour goes into the auxiliary slot at bytes 20–22, which only breathing
            // fills through the Effects table.
            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;
            LightParam[1] = 3;
        }

        /// <summary>
        /// Writes fixed RGB values into bytes 16–18 and leaves the mode byte unchanged.
        /// </summary>
        protected void SetDefaultPrimaryColor()
        {
            LightParam[16] = 37;
            LightParam[17] = 126;
            LightParam[18] = 239;
        }
        protected void SetDefaultAuxColor()
        {
            LightParam[20] = 255;
            LightParam[21] = 255;
            LightParam[22] = 255;
        }

        /// <summary>
        /// Fills seven RGB slots that start 4 bytes apart, at 16, 20, 24, 28, 32, 36 and 40. The
        /// fourth byte of each slot (19, 23, … 43) is left untouched.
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

        public void SetEffectBreathingRainbow(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 4;
        }

        /// <summary>
        /// Mode 9 has no case in GetEffect, so after this call GetEffect returns -1. The same
        /// happens with mode 10 from the dual-colour variant.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            LightParam[1] = 9;
        }

        public void SetEffectStartlightDualColors(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;
            LightParam[1] = 10;
        }

        /// <summary>
        /// Runs once before first use and copies each label from Effects into EffectOptions,
        /// keeping the same indexes.
        /// </summary>
        static Lighting()
        {
            foreach ((_, string name, _) in Effects)
                EffectOptions.Add(name);
        }

        /// <summary>
        /// Returns true only when the mode byte is 2.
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
        /// value is an index into Effects, and a value outside the list makes the List indexer
        /// throw before anything is written. The steps run in order: the setter changes LightParam,
        /// both colours are saved under that index, and then the whole block is sent. Example:
        /// value 3 selects breathing, which sets bytes 16–18 to c, bytes 20–22 to c_alt and byte 1
        /// to 3.
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt)
        {
            Logger.Trace("lighting {0}", value);
            Effects[value].Item3(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }
        /// <summary>
        /// effect is used only as the history key, and the mode byte is not changed. The new colour
        /// is sent right away, together with whatever mode is already set.
        /// </summary>
        internal void SetAuxColor(int effect, Color value)
        {
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;
            SaveHistoryAuxColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }
        internal void SetPrimaryColor(int effect, Color value)
        {
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;
            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }
        /// <summary>
        /// Every history read or write opens this database file again and closes it when the using
        /// scope ends.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG829URJP_color.db");
        /// <summary>
        /// Reads the next 64 bytes of the profile stream. Profile.Parse therefore has to call this
        /// right after it reads the 256-byte action block.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);
            this.Device = device;
            this.KeyMatrix = Matrix;
        }
        /// <summary>
        /// Searches Effects in order. For an unknown name, FirstOrDefault returns a default tuple
        /// that matches no entry, so IndexOf returns -1.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            (string, string, Action<Lighting, Color, Color>) effect = Effects.Where(e => e.Item1 == name).FirstOrDefault();
            int i = Effects.IndexOf(effect);
            return i;
        }
        /// <summary>
        /// Converts the device's mode byte into an Effects index. Example: byte 1 = 6 gives
        /// "drifting", which is index 1. Any mode byte with no case returns -1.
        /// </summary>
        public int GetEffect()
        {
            switch (LightParam[1])
            {
                case 0:
                    return GetEffectByName("off");
                case 1:
                    return GetEffectByName("static");
                case 2:
                    return GetEffectByName("customize");
                case 3:
                    return GetEffectByName("breathing");
                case 4:
                    return GetEffectByName("breathing_rainbow");
                case 5:
                    return GetEffectByName("surfing");
                case 6:
                    return GetEffectByName("drifting");
                case 7:
                    return GetEffectByName("fading_trace");
                case 8:
                    return GetEffectByName("laser");
                default:
                    return -1;
            }
        }
      
        /// <summary>
        /// Each check calls GetEffect again. The result is true for static, fading_trace, customize
        /// and breathing.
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

        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// True for laser, drifting, fading_trace, breathing, breathing_rainbow and surfing. For
        /// static, customize, off and unknown modes it is false.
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
            if (GetEffect() == GetEffectByName("fading_trace"))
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
            return false;
        }
        /// <summary>
        /// When init is false, a colour saved for this effect index comes first. If none is saved,
        /// it uses bytes 16–18. When init is true, the database is not opened and the raw bytes
        /// come back with alpha 255.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            if (!init)
            {
                using LiteDatabase db = new LiteDatabase(ColorHistoryDbPath);
                ColorHistory item = db.GetCollection<ColorHistory>("ColorHistory").FindOne(o => o.Effect == effect);
                if (item != null)
                {
                    return item.CreateColor();
                }
                // An all-zero primary colour counts as unset, and the fixed colour in Red is
                // returned in its place.
                if (LightParam[16] == 0 && LightParam[17] == 0 && LightParam[18] == 0)
                {
                    Color Red = Color.FromRgb(0xD7, 0x1B, 0x1A);
                    return Red;
                }
                return Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
            }
            return new Color { R = LightParam[16], G = LightParam[17], B = LightParam[18], A = 255 };
        }
        /// <summary>
        /// Without a saved record this returns black. Unlike GetColor, it does not fall back to
        /// bytes 20–22 unless init is true.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using LiteDatabase db = new LiteDatabase(ColorHistoryDbPath);
                ColorHistory item = db.GetCollection<ColorHistory>("ColorHistory").FindOne(o => o.Effect == effect);
                if (item != null)
                {
                    return item.CreateAltColor();
                }
                return Color.FromRgb(0, 0, 0);
            }
            return new Color { R = LightParam[20], G = LightParam[21], B = LightParam[22], A = 255 };
        }

        internal int GetFrequency()
        {
            return LightParam[3];
        }

        /// <summary>
        /// Clamps the value to 0–3 before storing it. For example, 5 is stored as 3 and -2 as 0.
        /// </summary>
        internal void SetFrequency(int value)
        {
            if (value < 0)
                value = 0;
            if (value > 3)
                value = 3;
            LightParam[3] = (byte)value;
            WriteLightingPacket(GetLigthingPacket());
        }

        public int GetBrightness()
        {
            return LightParam[2];
        }

        /// <summary>
        /// Steps brightness down by one and wraps from 0 to 2, so the cycle is 2 → 1 → 0 → 2. A
        /// stored value above 2, such as 5, steps down through 4 and 3 before it enters the cycle.
        /// Nothing is sent here, so the new value goes out with the next lighting packet.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            byte value = LightParam[2];

            if(value > 0)
            {
                value -= 1;
            }
            else
            {
                value = 2;
            }
            LightParam[2] = value;
        }

  
        /// <summary>
        /// Holds the last Base64 packet sent. It starts as null, and any non-null string compares
        /// as different from null, so the first write always goes out.
        /// </summary>
        protected string buffered_lighting_packet;
        /// <summary>
        /// Compares by exact string. A packet is published on the message bus registered for this
        /// device path under the "WriteLightingPacket" topic only when it differs from the previous
        /// one. The buffer is updated before sending.
        /// </summary>
        protected void WriteLightingPacket(string lighting)
        {
            if (String.Compare(lighting, buffered_lighting_packet) != 0)
            {
                buffered_lighting_packet = lighting;
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
            }
            else
            {
                Logger.Trace("Ignore Write");
            }
        }

        /// <summary>
        /// Builds a 120-bit mask from bytes 48–62, where bit n is bit n%8 of byte 48+n/8, least
        /// significant first. For example, DeviceOffset 10 is bit 2 of byte 49. Only keys whose
        /// action is a KBBaseAction add their scancode. The HashSet compares byte arrays by
        /// reference, so two separate arrays with the same content both stay in the set.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            BitArray key_select_bitarr = new BitArray(LightParam.Skip(48).Take(15).ToArray());
            HashSet<byte[]> selectkeys = new HashSet<byte[]>();
            foreach (KeyPosition key in this.KeyMatrix)
            {
                if (key_select_bitarr[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction action)
                    {
                        selectkeys.Add(action.Scancode);
                    }
                }
            }
            return selectkeys;
        }

        /// <summary>
        /// Uses the same decoding, but on a block and key set supplied by the caller instead of
        /// this instance's own.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, ISet<KeyPosition> mKeyMatrix)
        {
            BitArray key_select_bitarr = new BitArray(mLightParam.Skip(48).Take(15).ToArray());
            HashSet<byte[]> selectkeys = new HashSet<byte[]>();
            foreach (KeyPosition key in mKeyMatrix)
            {
                if (key_select_bitarr[key.DeviceOffset])
                {
                    if (key.KeyAction is KBBaseAction action)
                    {
                        selectkeys.Add(action.Scancode);
                    }
                }
            }
            return selectkeys;
        }

        /// <summary>
        /// Rebuilds the mask from an all-clear array, so any key not in the set is turned off.
        /// Every action in the set must be the KeyAction of some key in KeyMatrix, because the
        /// matching key's DeviceOffset is read without a null check.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            BitArray key_select_bitarr = new BitArray(15 * 8);
            foreach (var k in ligting_on_set)
            {
                KeyPosition key = this.KeyMatrix.FirstOrDefault(o =>
                {
                    if (o == null)
                        return false;
                    if (k.CurrentAction is KBBaseAction action)
                        return (o.KeyAction == action);
                    return false;
                }
                );
                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                key_select_bitarr.Set(key.DeviceOffset, true);
            }
            // The 120 bits fill exactly 15 bytes, 48 through 62, and replace the previous
            // selection.
            key_select_bitarr.CopyTo(this.LightParam, 48);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Base64 of the whole 64-byte block, which is 88 characters long.
        /// </summary>
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(LightParam);
        }

        /// <summary>
        /// Updates or inserts the record for this effect index, changing only the primary colour. A
        /// newly inserted record has Channel 0 and leaves the auxiliary fields at their defaults.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using LiteDatabase db = new LiteDatabase(ColorHistoryDbPath);
            ILiteCollection<ColorHistory> ColorHistory = db.GetCollection<ColorHistory>("ColorHistory");
            ColorHistory item = ColorHistory.FindOne(o => o.Effect == effect);
            if (item == null)
            {
                ColorHistory.Insert(new ColorHistory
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
                item.R = c.R;
                item.G = c.G;
                item.B = c.B;
                ColorHistory.Update(item);
            }
        }
        /// <summary>
        /// Same as the primary-colour version, but for RAlt/GAlt/BAlt. A new record leaves R, G and
        /// B at their defaults.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using LiteDatabase db = new LiteDatabase(ColorHistoryDbPath);
            ILiteCollection<ColorHistory> ColorHistory = db.GetCollection<ColorHistory>("ColorHistory");
            ColorHistory item = ColorHistory.FindOne(o => o.Effect == effect);
            if (item == null)
            {
                ColorHistory.Insert(new ColorHistory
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
                item.RAlt = c_alt.R;
                item.GAlt = c_alt.G;
                item.BAlt = c_alt.B;
                ColorHistory.Update(item);
            }
        }
        /// <summary>
        /// Writes both colours into the record for this effect index in one update.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using LiteDatabase db = new LiteDatabase(ColorHistoryDbPath);
            ILiteCollection<ColorHistory> ColorHistory = db.GetCollection<ColorHistory>("ColorHistory");
            ColorHistory item = ColorHistory.FindOne(o => o.Effect == effect);
            if (item == null)
            {
                ColorHistory.Insert(new ColorHistory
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
                item.R = c.R;
                item.G = c.G;
                item.B = c.B;

                item.RAlt = c_alt.R;
                item.GAlt = c_alt.G;
                item.BAlt = c_alt.B;

                ColorHistory.Update(item);
            }
        }
    }
}
