using Resto.Data;

namespace LormeDor.iiko.Back.Plugins.Biometric.Settings
{
    /// <summary>
    /// A row of the fingerprint registration list: one back-office user.
    /// </summary>
    public class NewEmployee
    {
        public NewEmployee(User user)
        {
            User = user;
        }

        public User User { get; }
    }

    /// <summary>
    /// A row of the face registration list: one back-office user.
    /// </summary>
    public class NewEmployeeFace
    {
        public NewEmployeeFace(User user)
        {
            User = user;
        }

        public User User { get; }
    }
}
