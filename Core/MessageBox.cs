using System.Windows.Forms;

namespace Core {
  /// <summary>
  /// Сообщения пользователю, общие для программ комплекса.
  /// </summary>
  public static class MessageBox {
    /// <summary>
    /// Показывает сообщение поверх активного окна программы.
    /// </summary>
    public static DialogResult Show( string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon ) {
      return System.Windows.Forms.MessageBox.Show( Form.ActiveForm, text, caption, buttons, icon );
    }
  }
}
