/*
 * Passes each text request to StringManager, always naming typeof(S) as the owner of the id.
 */
namespace TELTATRO.CatapultResponsiveLayoutKit {
  using System;

  using TELTATRO.CoreKit;
  using TELTATRO.XmlKit;
  using TELTATRO.XmlTextApi;
  using TELTATRO.XmlTextKit;

  internal abstract class S : StringManager {
  #region StringManager interface
    public static String Get(int id, String s) {
      return StringManager.Get(typeof(S), id, s);
    }

    /// <summary>
    /// This overload also forwards a StringList of languages.
    /// </summary>
    public static String Get(StringList langs, int id, String s) {
      return StringManager.Get(langs, typeof(S), id, s);
    }

    public static String GetSL(int id, String s) {
      return StringManager.GetSL(typeof(S), id, s);
    }
  #endregion
  }
}
