/*
 * Keeps a static stack of shown forms. ShowForm pushes a form once, sets its owner and shows it.
 * CloseForm pops the top form, shows its owner again and closes it, and CurrentForm returns the
 * top form or null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LORROLIO.Util
{
    public class FormManager
    {
        private static Stack<Form> m_forms = new Stack<Form>();

        public static void ShowForm(Form owner, Form form)
        {
            // A form already on the stack is shown again, without a second push or a new owner.
            if(!m_forms.Contains(form))
            {
                form.Owner = owner;
                m_forms.Push(form);
            }
            form.Show();
        }

        /// <summary>
        /// Закрывает верхнюю по стэку форму
        /// </summary>
        public static void CloseForm()
        {
            if(m_forms.Count >0 )
            {
                Form f = m_forms.Pop();

                if (f.Owner != null) f.Owner.Show();

                f.Close();
            }
        }

        /// <summary>
        /// Отдает текущую форму, перед пользователем
        /// </summary>
        /// <returns>форма</returns>
        public static Form CurrentForm()
        {
            if (m_forms.Count > 0)
                return m_forms.Peek();
            return null;
        }
    }
}
