using System;

namespace Get.Component.JsonConfig.Abstractions
{
    /// <summary>
    /// Gives read access to one settings object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IConfigService<T> where T : class, new()
    {
        /// <summary>
        /// Reads one value of the settings, e.g. <c>Get(s => s.Url)</c>.
        /// </summary>
        TV Get<TV>(Func<T, TV> selector);
    }
}
