namespace Galbetor.Module.RG66
{
    /// <summary>
    /// The receiver's profile as stored in its LiteDB file: the mice's ProfileRaw, whose packet is
    /// here the receiver's lighting block. The nested types are the profile parts the view model's
    /// full constructor names; nothing fills them.
    /// </summary>
    public class ProfileRaw : Common.KeyboardMouse.ProfileRaw
    {
        public class Key { }

        public class DriverInfoData { }

        public class LightingEffect { }

        public class PerformanceSetting { }

        public class LightSetting_New_Item { }
    }
}
