/*
 * Holds a keyboard's 64-byte lighting block, edits it with per-effect setters and sends it to the
 * device as a Base64 string over a per-device MessageBus. Byte 1 selects the effect, byte 2 the
 * brightness, byte 3 the frequency, bytes 16–18 and 20–22 the primary and auxiliary colours, and
 * bytes 48–62 a per-key on/off bitmap. Effect numbers seen by callers are indexes into the static
 * Effects table, and GetEffect maps the effect byte back to one. Colours picked per effect are
 * saved in a LiteDB collection keyed by that index. A packet identical to the last one sent is not
 * sent again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using LiteDB;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG829UR.Protocol
{
    public class Lighting
    {

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every setter edits this block in place, and GetLigthingPacket encodes the whole of it,
        /// so the fixed indexes used here assume the 64 bytes read by the constructor.
        /// </summary>
        public byte[] LightParam;

        /// <summary>
        /// Each key's DeviceOffset is a bit index into the 120-bit map stored at bytes 48–62.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        private readonly PrimitiveDevice Device;
       /// <summary>
       /// Holds the last Base64 packet handed to the message bus. It is null until the first send,
       /// so the first write always goes out.
       /// </summary>
       protected  string buffered_lighting_packet;

        /// <summary>
        /// Table order defines the effect numbers. SetLightingEffect indexes it directly,
        /// GetEffectByName returns positions in it, and EffectOptions copies the labels in the same
        /// order, so reordering entries changes the numbers stored in colour history. Each delegate
        /// receives the instance, the primary colour and the alternate colour. Only the breathing
        /// entry passes the alternate colour on.
        /// </summary>
        private static List<(string, string, Action<Lighting,System.Windows.Media.Color,System.Windows.Media.Color>)> Effects { get; } = new List<(string, string,Action<Lighting, System.Windows.Media.Color, System.Windows.Media.Color>)>()
        {
            ("surfing",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"),(l,c,c_alt)=>l.SetEffectSurfing(c)),
            ("drifting",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"),(l,c,c_alt)=>l.SetEffectDrifting(c)),
            ("breathing_rainbow",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"),(l,c,c_alt)=>l.SetEffectBreathingRainbow(c)),
            ("breathing",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"),(l,c,c_alt)=>l.SetEffectBreathing(c,c_alt)),
            ("static",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Static"),(l,c,c_alt)=>l.SetEffectStatic(c)),
            ("customize",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Customize"),(l,c,c_alt)=>l.SetEffectCustomize(c)),
            ("fading_trace",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"),(l,c,c_alt)=>l.SetEffectFadingTrace(c)),
            ("laser",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Laser"),(l,c,c_alt)=>l.SetEffectLaser(c)),
            ("off",Legion.Haller.Internationalization.FindString("Legion.Mouse.Lighting.Off"),(l,c,c_alt)=>l.SetEffectOff())
        };

        /// <summary>
        /// Localized labels in the same index order as Effects, filled once by the static
        /// constructor.
        /// </summary>
        public static List<string> EffectOptions { get; } =new List<string>();

        static Lighting()
        {
            foreach (var effect in Effects)
            {
                EffectOptions.Add(effect.Item2);
            }
        }

        public void SetEffectOff() {
            // Only the effect byte changes; the colour and key-bitmap bytes keep their previous
            // values.
            this.LightParam[1] = 0x00; // Effect Type
        }

        public void SetEffectStatic(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[1] = 0x01; // Effect Type
        }

        public void SetEffectSpiral() {
            // Fills the colour slots with the fixed palette, then writes 0x02. SetEffectCustomize
            // writes the same effect byte, so GetEffect reports this state as customize.
            SetColorfull();
            this.LightParam[1] = 0x02; // Effect Type
        }

        public void SetEffectLaser(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[1] = 0x08; // Effect Type
        }

        public void SetEffectSurfing(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[1] = 0x05; // Effect Type
        }

        public void SetEffectDrifting(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[1] = 0x06; // Effect Type
        }

        public void SetEffectFadingTrace(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[1] = 0x07; // Effect Type
        }

        public void SetEffectCustomize(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            // IsLayoutEnable checks for 0x02 before it allows per-key editing of bytes 48–62.
            this.LightParam[1] = 0x02; // Effect Type
        }

        /// <summary>
        /// Of the entries in the Effects table, only this one uses the second colour, which it
        /// stores at bytes 20–22.
        /// </summary>
        public void SetEffectBreathing(System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[20] = c_alt.R; // R Value
            this.LightParam[21] = c_alt.G; // G Value
            this.LightParam[22] = c_alt.B; // B Value
            this.LightParam[1] = 0x03; // Effect Type
        }

        /// <summary>
        /// Writes a fixed primary colour into bytes 16–18 without touching the effect byte.
        /// </summary>
        protected void SetDefaultPrimaryColor()
        {
            this.LightParam[16] = 0x25; // R Value
            this.LightParam[17] = 0x7e; // G Value
            this.LightParam[18] = 0xef; // B Value
        }

        protected void SetDefaultAuxColor()
        {
            this.LightParam[20] = 0xFF; // R Value
            this.LightParam[21] = 0xFF; // G Value
            this.LightParam[22] = 0xFF; // B Value
        }

        /// <summary>
        /// Writes seven fixed RGB triplets into slots that start every four bytes from 16 (16, 20,
        /// …, 40). The fourth byte of each slot is left untouched.
        /// </summary>
        protected void SetColorfull()
        {
            this.LightParam[16] = 0xFF; // R Value
            this.LightParam[17] = 0x00; // G Value
            this.LightParam[18] = 0x00; // B Value
            this.LightParam[20] = 0xFF; // R Value
            this.LightParam[21] = 0xFF; // G Value
            this.LightParam[22] = 0xFF; // B Value
            this.LightParam[24] = 0x00; // R Value
            this.LightParam[25] = 0xFF; // G Value
            this.LightParam[26] = 0x00; // B Value
            this.LightParam[28] = 0x00; // R Value
            this.LightParam[29] = 0x00; // G Value
            this.LightParam[30] = 0xFF; // B Value
            this.LightParam[32] = 0xFF; // R Value
            this.LightParam[33] = 0x00; // G Value
            this.LightParam[34] = 0xFF; // B Value
            this.LightParam[36] = 0xFF; // R Value
            this.LightParam[37] = 0xFF; // G Value
            this.LightParam[38] = 0x00; // B Value
            this.LightParam[40] = 0x00; // R Value
            this.LightParam[41] = 0xFF; // G Value
            this.LightParam[42] = 0xFF; // B Value
        }

        public void SetEffectBreathingRainbow(System.Windows.Media.Color c)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[1] = 0x04; // Effect Type

        }

        /// <summary>
        /// Absent from the Effects table, and GetEffect has no case for 0x09, so after this call
        /// GetEffect returns -1.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            this.LightParam[1] = 0x09; // Effect Type
        }

        /// <summary>
        /// As with starlight, GetEffect has no case for 0x0A and returns -1 for this effect.
        /// </summary>
        public void SetEffectStartlightDualColors(System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
        {
            this.LightParam[16] = c.R; // R Value
            this.LightParam[17] = c.G; // G Value
            this.LightParam[18] = c.B; // B Value
            this.LightParam[20] = c_alt.R; // R Value
            this.LightParam[21] = c_alt.G; // G Value
            this.LightParam[22] = c_alt.B; // B Value
            this.LightParam[1] = 0x0A; // Effect Type
        }

        internal bool IsLayoutEnable()
        {
            // Per-key layout editing is offered only while the effect byte is 0x02.
            if (this.GetEffect() == GetEffectByName("customize"))
            return true;

            return false;
        }

        internal void SetLightingEffect(int value, System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
        {
            // The steps run in order: the delegate edits LightParam, the colours are saved under
            // the same index, and only then is the updated block sent. A value outside 0–8 makes
            // the list indexer throw before anything is saved or sent.
            Logger.Trace("lighting {0}", value);
            Effects[value].Item3(this,c,c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(this.GetLigthingPacket());
        }

        /// <summary>
        /// The effect argument only keys the history record. The effect byte is not changed, so the
        /// colour is sent under whatever effect is active.
        /// </summary>
        internal void SetAuxColor(int effect, System.Windows.Media.Color value)
        {
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;

            SaveHistoryAuxColor(effect, value);

            WriteLightingPacket(this.GetLigthingPacket());
        }

        /// <summary>
        /// Mirrors SetAuxColor for bytes 16–18 and the primary fields of the history record.
        /// </summary>
        internal void SetPrimaryColor(int effect, System.Windows.Media.Color value)
        {
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;

            SaveHistoryPrimaryColor(effect, value);

            WriteLightingPacket(this.GetLigthingPacket());
        }


        /// <summary>
        /// One LiteDB file is shared by every instance. Each history read or write opens and
        /// disposes its own connection.
        /// </summary>
        protected string ColorHistoryDbPath = Galbetor.Utility.CommonPath.GetFilePath("legion_user_KG829UR_color.db");


        /// <summary>
        /// Consumes exactly 64 bytes from the reader, so the caller's next read starts at the field
        /// after the lighting block.
        /// </summary>
        public Lighting(System.IO.BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);
            Device=  device;
            this.KeyMatrix= Matrix;

        }

       

        /// <summary>
        /// Returns the position of the named entry in Effects. An unknown name yields a default
        /// tuple that IndexOf does not find, giving -1.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var value = Effects.Where(e=>e.Item1==name).FirstOrDefault();
            return Effects.IndexOf(value);
        }

        public int GetEffect()
        {
            // Maps the device effect byte back to a table index: for example, 0x05 → "surfing" →
            // 0. The bytes 0x09 and 0x0A written by the starlight setters, and any other value,
            // fall through to -1.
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
            }
            return -1;
        }

        /// <summary>
        /// A primary-colour choice is offered for static, fading_trace, customize and breathing.
        /// Each check calls GetEffect again.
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
        /// Returns false for every effect, including breathing, which does store a second colour.
        /// </summary>
        public bool IsColorAltEnable()
        {

            return false;

        }

        /// <summary>
        /// Six effects take a speed setting. Static, customize and off do not, and neither does any
        /// byte that maps to -1.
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
        /// With init set, returns the colour currently in bytes 16–18 as opaque. Otherwise a saved
        /// history record for the effect index wins. Without one, the buffer colour is used unless
        /// it is all zero, in which case a fixed colour is returned: buffer 00 00 00 and no record
        /// gives (0xd7, 0x1b, 0x1a).
        /// </summary>
        public System.Windows.Media.Color GetColor(int effect,bool init=false)
        {
            if (!init)
            {
                
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var histories = db.GetCollection<ColorHistory>("ColorHistory");
                var history = histories.FindOne(o => o.Effect == effect);
                if (history != null)
                    return history.CreateColor();
                else
                    if (LightParam[16] == 0x00 && LightParam[17] == 0x00 && LightParam[18] == 0x00)
                    return System.Windows.Media.Color.FromRgb(0xd7, 0x1b, 0x1a);
                else
                    return System.Windows.Media.Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);

            }
            }
            else
                return new System.Windows.Media.Color() { R = LightParam[16], G = LightParam[17], B = LightParam[18], A=255 };

        }

        /// <summary>
        /// Unlike GetColor, the non-init path never reads the buffer, so a missing history record
        /// yields black.
        /// </summary>
        public System.Windows.Media.Color GetColorAlt(int effect,bool init=false)
        {
            if(!init)
            {
                
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var histories = db.GetCollection<ColorHistory>("ColorHistory");
                    var history = histories.FindOne(o => o.Effect == effect);
                    if (history != null)
                        return history.CreateAltColor();
                    else
                        return System.Windows.Media.Color.FromRgb(0x00, 0x00, 0x00);
                }
            }
            else 
                return new System.Windows.Media.Color() { R = LightParam[20], G = LightParam[21], B = LightParam[22], A=255 };

        }

        /// <summary>
        /// Byte 3 holds the speed level that SetFrequency keeps within 0–3.
        /// </summary>
        internal int GetFrequency()
        {
            return (int)this.LightParam[3];
        }

        /// <summary>
        /// Clamps before the byte cast so out-of-range ints cannot wrap: 7 → 3 and -2 → 0. Unlike
        /// the colour setters, it sends without saving any history.
        /// </summary>
        internal void SetFrequency(int value)
        {
            if (value < 0)
                value = 0;
            if (value > 0x03)
                value = 0x03;

            byte  byteValue= (byte)value;
            this.LightParam[3] = byteValue;
            WriteLightingPacket(this.GetLigthingPacket());
        }

        /// <summary>
        /// Byte 2 is the level cycled by ToggleLightingBrightness.
        /// </summary>
        public int GetBrightness()
        {
            return (int)this.LightParam[2];
        }

        /// <summary>
        /// Steps down one level and wraps from 0 to 2, giving 2 → 1 → 0 → 2; a value above 2 just
        /// decrements. Only the buffer changes, so the new level goes to the device with the next
        /// packet write.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            byte b = this.LightParam[2];
            if (b > 0)
            {
                b -= 1;
            }
            else
            {
                b = 2;
            }
            this.LightParam[2] = b;
        }

        /// <summary>
        /// Sends only when the Base64 text differs from the last one sent, so repeating an
        /// identical setting produces no message. The bus is resolved from Splat with the device
        /// path as contract, giving each device its own channel.
        /// </summary>
        protected void WriteLightingPacket(string lighting)
        {

            if(string.Compare(lighting,buffered_lighting_packet)!=0)
            {
                buffered_lighting_packet = lighting;
                
               
                    Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
            }
            else
                Logger.Trace("Ignore Write");
        }

        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
           // Bytes 48–62 are 15 bytes, or 120 bits. BitArray numbers bits least-significant first
           // within each byte, so DeviceOffset 10 is bit 2 of byte 49.
           BitArray array = new BitArray(LightParam.Skip(48).Take(15).ToArray());
            // Arrays in a HashSet compare by reference, so lookups must use the same Scancode
            // instances that were added.
            var ligting_on_set = new HashSet<byte[]>();
            foreach (var key in KeyMatrix)
            {
                if (array[key.DeviceOffset])
                    if (key.KeyAction is KBBaseAction)
                        ligting_on_set.Add(((KBBaseAction)key.KeyAction).Scancode);
            }
            return ligting_on_set;

        }

        /// <summary>
        /// Performs the same lookup over a caller-supplied block and key set, so a bitmap can be
        /// read without touching this instance's fields.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey( byte[] mLightParam,ISet<KeyPosition> mKeyMatrix)
        {
            BitArray array = new BitArray(mLightParam.Skip(48).Take(15).ToArray());
            var ligting_on_set = new HashSet<byte[]>();
            foreach (var key in mKeyMatrix)
            {
                if (array[key.DeviceOffset])
                    if (key.KeyAction is KBBaseAction)
                        ligting_on_set.Add(((KBBaseAction)key.KeyAction).Scancode);
            }
            return ligting_on_set;

        }
        /// <summary>
        /// Rebuilds the whole bitmap from scratch, so keys absent from the set are cleared. Each
        /// action is matched to a key by reference equality between the key's KeyAction and the
        /// action's CurrentAction.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            BitArray array = new BitArray(120);
            foreach (var k in ligting_on_set)
            {
                var key = this.KeyMatrix.Where(o => { if (o != null) if (o.KeyAction is KBBaseAction) if(o.KeyAction==k.CurrentAction) return true; return false; }).FirstOrDefault();
                Logger.Trace("Selected index = {0} , and key name = {1}", key.DeviceOffset, k.CurrentAction.Name);
                array[key.DeviceOffset] = true;
                
            }
            // CopyTo packs the 120 bits into 15 bytes at 48–62, replacing the previous map.
            array.CopyTo(LightParam,48);
            this.WriteLightingPacket( this.GetLigthingPacket());
        }
        /// <summary>
        /// This Base64 text of all 64 bytes is both the message payload and the value
        /// WriteLightingPacket compares to detect a change.
        /// </summary>
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(LightParam);
        }

       /// <summary>
       /// Keeps one record per effect index. It updates the primary colour of an existing record,
       /// or inserts one with channel 0 without setting the alternate fields.
       /// </summary>
       protected void  SaveHistoryPrimaryColor(int effect ,System.Windows.Media.Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var histories = db.GetCollection<ColorHistory>("ColorHistory");
                var history = histories.FindOne(o => o.Effect == effect);
                if (history == null)
                    histories.Insert(new ColorHistory() { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0x00 });
                else
                {
                    history.R = c.R;
                    history.G = c.G;
                    history.B = c.B;
                    histories.Update(history);

                }


            }
        }

        /// <summary>
        /// Same record handling as SaveHistoryPrimaryColor, but only for the alternate colour
        /// fields.
        /// </summary>
        protected void SaveHistoryAuxColor (int effect, System.Windows.Media.Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var histories = db.GetCollection<ColorHistory>("ColorHistory");
                var history = histories.FindOne(o => o.Effect == effect);
                if (history == null)
                    histories.Insert(new ColorHistory() { Effect = effect, Channel = 0x00, RAlt = c_alt.R, GAlt = c_alt.G, BAlt = c_alt.B });
                else
                {
                    history.RAlt = c_alt.R;
                    history.GAlt = c_alt.G;
                    history.BAlt = c_alt.B;
                    histories.Update(history);

                }
            }
        }
            /// <summary>
            /// SetLightingEffect calls this, so picking an effect stores both colours passed in,
            /// even for effects whose delegate ignores the alternate one.
            /// </summary>
            protected void SaveHistoryColor( int effect, System.Windows.Media.Color c, System.Windows.Media.Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var histories = db.GetCollection<ColorHistory>("ColorHistory");
                var history = histories.FindOne(o => o.Effect == effect);
                if (history == null)
                    histories.Insert(new ColorHistory() { R = c.R, G = c.G, B = c.B, Effect = effect, Channel = 0x00, RAlt = c_alt.R, GAlt = c_alt.G, BAlt = c_alt.B });
                else
                {
                    history.R = c.R;
                    history.G = c.G;
                    history.B = c.B;
                    history.RAlt = c_alt.R;
                    history.GAlt = c_alt.G;
                    history.BAlt = c_alt.B;
                    histories.Update(history);

                }

            }
        }
    }
}
