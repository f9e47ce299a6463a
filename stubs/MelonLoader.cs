// Stand-in for MelonLoader: the mod's base class, its logger and the attribute that registers it.
using System.Reflection;

namespace MelonLoader;

public sealed class MelonInfoAttribute : Attribute
{
    /// <summary>
    /// Version and author are dropped here; MelonLoader's attribute keeps them as Version and
    /// Author.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author) => (SystemType, Name) = (type, name);

    public Type SystemType { get; }
    public string Name { get; }
}

public abstract class MelonMod
{
    protected MelonMod() => LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>().Name);

    public MelonLogger.Instance LoggerInstance { get; }

    public virtual void OnInitializeMelon() { }

    public virtual void OnUpdate() { }
}

public static class MelonLogger
{
    public sealed class Instance(string name)
    {
        /// <summary>
        /// Writes only "[name] text" to the console; MelonLoader's logger also puts a timestamp
        /// first and copies the line to its log file.
        /// </summary>
        public void Msg(string text) => Console.WriteLine($"[{name}] {text}");
    }
}
