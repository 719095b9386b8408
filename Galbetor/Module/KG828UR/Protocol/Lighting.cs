/*
 * Holds a keyboard's 64-byte lighting block and turns UI choices into edits of it. Effect setters
 * write an effect code at byte 1 and RGB colors into 4-byte slots from byte 16. Brightness and
 * frequency live at bytes 2 and 3, and bytes 48 to 62 are a 120-bit mask of keys lit in custom
 * mode. The static Effects table links each UI option index to a setter, and GetEffect maps the
 * device code back to that index. After a change the block is Base64-encoded and posted on the
 * device's MessageBus, skipping a repeat of the last packet, and chosen colors are kept per effect
 * index in a LiteDB file.
 */
using LiteDB;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.Utility;
using Legion.Haller;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galbetor.Module.KG828UR.Protocol
{
    public class Lighting
    {
        /// <summary>
        /// Per-user LiteDB file holding one ColorHistory record per effect index; each history
        /// method opens and disposes it within a single call.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG828UR_color.db");
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The block as read from the profile; every getter and setter indexes into it directly,
        /// and this exact array is what gets Base64-encoded and sent.
        /// </summary>
        public byte[] LightParam;

        /// <summary>
        /// Key positions whose DeviceOffset is the bit index into the key mask at bytes 48 to 62.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;

        /// <summary>
        /// Its DevicePath selects the MessageBus contract used when sending.
        /// </summary>
        readonly PrimitiveDevice Device;

        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            // Consumes exactly the next 64 bytes of the reader, so the caller's read order decides
            // which part of the stream becomes this block; fixed indexes up to 62 later assume all
            // 64 bytes were present.
            this.LightParam = reader.ReadBytes(64);
            this.Device = device;
            this.KeyMatrix = Matrix;
        }

        /// <summary>
        /// Returns the named entry's position in Effects, which is also its position in
        /// EffectOptions. For an unknown name, FirstOrDefault yields the default tuple, which is
        /// not in the list, so the result is -1.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var effect = Effects.Where(
                 (e) =>
                 {
                     return e.Item1 == name;
                 }
                ).FirstOrDefault();

            return Effects.IndexOf(effect);
        }

        public int GetEffect()
        {
            // Translates the device effect code into an Effects index, not into the code itself:
            // 0x01 gives "static", which sits at index 4. Codes with no case, such as 0x09 and
            // 0x0A written by the starlight setters, return -1.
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
        /// True only for static, fading_trace, customize and breathing; when GetEffect returns -1
        /// nothing matches, since every name checked exists in Effects.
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

        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// Frequency applies to laser, drifting, fading_trace, breathing, breathing_rainbow and
        /// surfing; static, customize, off and unknown codes give false.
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
        /// Changes only the effect code; the stored colors stay in the block.
        /// </summary>
        public void SetEffectOff()
        {
            LightParam[1] = 0x00;
        }

        /// <summary>
        /// Each effect setter writes its colors first and the effect code at byte 1 last; none of
        /// them sends, which SetLightingEffect does after saving history.
        /// </summary>
        public void SetEffectStatic(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x01;
        }

        /// <summary>
        /// Fills the multi-color slots and writes code 0x02, the same code SetEffectCustomize uses,
        /// so GetEffect reports it as customize.
        /// </summary>
        public void SetEffectSpiral()
        {
            SetColorfull();

            LightParam[1] = 0x02;
        }

        public void SetEffectLaser(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x08;
        }

        public void SetEffectSurfing(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x05;
        }

        public void SetEffectDrifting(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x06;
        }

        public void SetEffectFadingTrace(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x07;
        }

        public void SetEffectCustomize(System.Windows.Media.Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[1] = 0x02;

        }

        /// <summary>
        /// Primary color goes to bytes 16 to 18 and the second color to 20 to 22; byte 19 is
        /// skipped, giving 4-byte color slots.
        /// </summary>
        public void SetEffectBreathing(System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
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
        /// Writes a fixed primary color without changing the effect code or sending anything.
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
        /// Fills seven color slots at offsets 16, 20, 24, 28, 32, 36 and 40, setting only the first
        /// three bytes of each and leaving every fourth byte untouched.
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

            LightParam[1] = 0x04;
        }

        /// <summary>
        /// Uses code 0x09, which has no case in GetEffect.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();

            LightParam[1] = 0x09;
        }

        public void SetEffectStartlightDualColors(System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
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
        /// Returns the raw byte; SetFrequency keeps it in 0 to 3, but a value loaded from the
        /// device comes back unchanged.
        /// </summary>
        internal int GetFrequency()
        {
            return LightParam[3];
        }

        internal void SetFrequency(int value)
        {
            // Clamps before the byte cast so -1 becomes 0 and 7 becomes 3 instead of wrapping; the
            // block is then sent at once.
            if (value < 0)
                value = 0;

            if (value > 3)
                value = 3;

            byte b = (byte)value;

            LightParam[3] = b;
            WriteLightingPacket(GetLigthingPacket());
        }

        public int GetBrightness()
        {
            return LightParam[2];
        }
        internal void ToggleLightingBrightness()
        {
            // Steps down and wraps: 2 to 1, 1 to 0, 0 back to 2. A stored value above 2, say 5,
            // first steps to 4. Only the block changes; nothing is sent here.
            byte b = LightParam[2];

            // brightness 1/3 ~ 3/3
            if (b > 0)
                b--;
            else
                b = 2;

            LightParam[2] = b;
        }

        /// <summary>
        /// Last Base64 packet posted; it starts null, so the first write is always sent because
        /// string.Compare ranks any string above null.
        /// </summary>
        protected string buffered_lighting_packet;
        protected void WriteLightingPacket(string lighting)
        {
            // Skips sending when the encoded block equals the last one posted, so repeated
            // identical changes reach the device once.
            if (string.Compare(lighting, buffered_lighting_packet) != 0)
            {
                buffered_lighting_packet = lighting;

                // The MessageBus is resolved from Splat with the device path as contract, keeping
                // packets for different devices apart.
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage<string>(lighting, "WriteLightingPacket");
            }
            else
                Logger.Trace("Ignore Write");
        }

        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            // Bytes 48 to 62 become 120 bits; BitArray numbers bits least significant first within
            // each byte, so DeviceOffset 10 reads bit 2 of byte 49. An offset of 120 or more
            // throws.
            BitArray ba = new BitArray(LightParam.Skip(48).Take(15).ToArray());
            HashSet<byte[]> hashset = new HashSet<byte[]>();

            foreach (var k in KeyMatrix)
            {
                if (ba[k.DeviceOffset])
                {
                    // Only keys bound to a KBBaseAction contribute, by their Scancode array; the
                    // set compares those arrays by reference.
                    if (k.KeyAction is KBBaseAction kba)
                        hashset.Add(kba.Scancode);
                }
            }

            return hashset;
        }

        /// <summary>
        /// Same decoding as the overload above, applied to the passed buffer and matrix without
        /// touching this instance's state.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, ISet<KeyPosition> mKeyMatrix)
        {
            BitArray ba = new BitArray(mLightParam.Skip(48).Take(15).ToArray());
            HashSet<byte[]> hashset = new HashSet<byte[]>();

            foreach (var k in mKeyMatrix)
            {
                if (ba[k.DeviceOffset])
                {
                    if (k.KeyAction is KBBaseAction kba)
                        hashset.Add(kba.Scancode);
                }
            }

            return hashset;
        }

        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            // Starts from a fresh 120-bit mask, so every key not in the given set ends up unlit;
            // the mask fully replaces bytes 48 to 62.
            BitArray ba = new BitArray(120);

            foreach (var k in ligting_on_set)
            {
                // Finds the key position whose KeyAction is the button's current KBBaseAction,
                // compared with ==; a button with another action type, or with no matching
                // position, gives null, and the log line below then throws on kp.DeviceOffset.
                var kp = KeyMatrix.Where(o => { if (o != null) { if (k.CurrentAction is KBBaseAction kbaseAction) { return o.KeyAction == kbaseAction; } } return false; }).FirstOrDefault();
                Logger.Trace("Selected index = {0} , and key name = {1}", kp.DeviceOffset, k.CurrentAction.Name);

                ba.Set(kp.DeviceOffset, true);
            }

            // CopyTo packs the 120 bits into 15 bytes from index 48 through 62, leaving byte 63 as
            // it was.
            ba.CopyTo(LightParam, 48);

            WriteLightingPacket(GetLigthingPacket());
        }

        public string GetLigthingPacket()
        {
            // This string is both the message payload and the key for duplicate suppression in
            // WriteLightingPacket.
            return Convert.ToBase64String(LightParam);
        }

        /// <summary>
        /// Upserts the primary color into this effect index's record; a new record gets only the
        /// primary fields and Channel 0.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, System.Windows.Media.Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var color = col.FindOne(o => o.Effect == effect);

                if (color == null)
                {
                    col.Insert(new ColorHistory() { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0 });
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
        /// Upserts the second color; a new record gets only the second-color fields and Channel 0.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, System.Windows.Media.Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var color = col.FindOne(o => o.Effect == effect);

                if (color == null)
                {
                    col.Insert(new ColorHistory() { Effect = effect, Channel = 0, RAlt = c_alt.R, GAlt = c_alt.G, BAlt = c_alt.B });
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
        /// Stores both colors at once; SetLightingEffect calls this on every effect change,
        /// including effects that use one color.
        /// </summary>
        protected void SaveHistoryColor(int effect, System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var color = col.FindOne(o => o.Effect == effect);

                if (color == null)
                {
                    col.Insert(new ColorHistory() { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0, RAlt = c_alt.R, GAlt = c_alt.G, BAlt = c_alt.B });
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

        /// <summary>
        /// With init false, a saved color for this effect index wins; otherwise the block's primary
        /// slot is used, except that all-zero RGB is replaced by a fixed default. With init true
        /// the database is not opened and the slot is returned directly, with alpha set to 0xFF
        /// because a new Color starts with alpha 0.
        /// </summary>
        public System.Windows.Media.Color GetColor(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var color = col.FindOne(o => o.Effect == effect);

                    if (color != null)
                    {
                        return color.CreateColor();
                    }

                    // has missing
                    if ((LightParam[16] == 0x00 && LightParam[17] == 0x00 && LightParam[18] == 0x00))
                    {
                        return System.Windows.Media.Color.FromRgb(0xD7, 0x1B, 0x1A);
                    }

                    return System.Windows.Media.Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                }
            }
            else
            {
                return new System.Windows.Media.Color()
                {
                    R = LightParam[16],
                    G = LightParam[17],
                    B = LightParam[18],
                    A = 0xFF,
                };
            }
        }

        /// <summary>
        /// Same lookup as GetColor for the slot at bytes 20 to 22, but with no saved record the
        /// fallback is black rather than the block's contents.
        /// </summary>
        public System.Windows.Media.Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var color = col.FindOne(o => o.Effect == effect);

                    if (color != null)
                    {
                        return color.CreateAltColor();
                    }

                    return System.Windows.Media.Color.FromRgb(0x00, 0x00, 0x00);
                }
            }
            else
            {
                return new System.Windows.Media.Color()
                {
                    R = LightParam[20],
                    G = LightParam[21],
                    B = LightParam[22],
                    A = 0xFF,
                };
            }
        }

        /// <summary>
        /// Order defines the effect index used across the class: position here equals position in
        /// EffectOptions, GetEffect results, the value SetLightingEffect takes and the history
        /// record key. Each entry holds an internal name, a localized label and the setter to
        /// apply; one-color entries ignore c_alt.
        /// </summary>
        static List<(string, string, Action<Lighting, Color, Color>)> Effects { get; } = new List<(string, string, Action<Lighting, Color, Color>)>()
        {
            ("surfing", Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectSurfing(c); }),
            ("drifting", Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (Lighting l, Color c, Color c_alt) => { l.SetEffectDrifting(c); }),
            ("breathing_rainbow", Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathingRainbow(c); }),
            ("breathing", Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathing(c, c_alt); }),
            ("static", Internationalization.FindString("Legion.Keyboard.Lighting.Static"), (Lighting l, Color c, Color c_alt) => { l.SetEffectStatic(c); }),
            ("customize", Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (Lighting l, Color c, Color c_alt) => { l.SetEffectCustomize(c); }),
            ("fading_trace", Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"), (Lighting l, Color c, Color c_alt) => { l.SetEffectFadingTrace(c); }),
            ("laser", Internationalization.FindString("Legion.Keyboard.Lighting.Laser"), (Lighting l, Color c, Color c_alt) => { l.SetEffectLaser(c); }),
            ("off", Internationalization.FindString("Legion.Mouse.Lighting.Off"), (Lighting l, Color c, Color c_alt) => { l.SetEffectOff(); })
        };
        public static List<string> EffectOptions { get; } = new List<string>();

        /// <summary>
        /// Runs after the static field initializers, so Effects is already filled and labels are
        /// copied in the same order.
        /// </summary>
        static Lighting()
        {
            foreach (var m in Lighting.Effects)
            {
                var option = m.Item2;
                EffectOptions.Add(option);
            }
        }

        internal bool IsLayoutEnable()
        {
            // Goes through GetEffect, so code 0x02 written by SetEffectSpiral also counts as
            // customize here.
            if (GetEffect() == GetEffectByName("customize"))
                return true;

            return false;
        }

        internal void SetLightingEffect(int value, Color c, Color c_alt)
        {
            Logger.Trace("lighting {0}", value);
            // value is an Effects index; one outside 0 to 8 makes the list indexer throw before
            // anything is written. For example, value 3 runs SetEffectBreathing with both colors,
            // saves them under index 3, then sends.
            Effects[value].Item3(this, c, c_alt);

            SaveHistoryColor(value, c, c_alt);

            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Edits the second color in place without touching the effect code, saves it under the
        /// given effect index and sends right away.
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
        /// Edits the primary color in place without touching the effect code, saves it under the
        /// given effect index and sends right away.
        /// </summary>
        internal void SetPrimaryColor(int effect, Color value)
        {
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;

            SaveHistoryPrimaryColor(effect, value);

            WriteLightingPacket(GetLigthingPacket());
        }
    }
}
