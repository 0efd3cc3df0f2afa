// Stand-in for the Catapult host's TELTATRO.CoreKit: strings, urls, property change and helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELTATRO.CoreKit
{
    public abstract class StringManager
    {
        public static string Get(Type type, int id, string s) => s;

        public static string Get(StringList langs, Type type, int id, string s) => s;

        public static string GetSL(Type type, int id, string s) => s;
    }

    public class StringList : List<string>
    {
    }

    public interface IUrl
    {
    }

    public class Url : IUrl
    {
        private readonly string _url;

        public Url(string url)
        {
            _url = url;
        }

        public override string ToString() => _url;

        public override bool Equals(object obj) => obj is Url other && string.Equals(_url, other._url, StringComparison.Ordinal);

        public override int GetHashCode() => _url.GetHashCode();
    }

    public class UrlList : List<Url>
    {
    }

    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void ExecutePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }

    public static class Singleton
    {
        private static readonly Dictionary<Type, object> __instances = new Dictionary<Type, object>();

        public static T FromType<T>() where T : new()
        {
            if (!__instances.TryGetValue(typeof(T), out object instance))
            {
                __instances[typeof(T)] = instance = new T();
            }

            return (T)instance;
        }
    }

    public static class CoreExtensions
    {
        public static bool StartsWithIgnoreCase(this string self, string value) => self.StartsWith(value, StringComparison.OrdinalIgnoreCase);

        public static void AddUnique<T>(this ICollection<T> self, T item)
        {
            if (!self.Contains(item))
            {
                self.Add(item);
            }
        }
    }
}
