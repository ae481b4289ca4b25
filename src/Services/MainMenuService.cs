using System;
using System.Collections.Generic;
using LORROLIO.Forms;
using System.Net;
using LORROLIO.Services;
using LORROLIO.Exceptions;

namespace LORROLIO.Services
{
    /// <summary>
    /// Сервис, который принимает список элементов главного меню,
    /// обновляет все эти сервисы, выдает информацию об ошибках и о текущей
    /// загрузке.
    /// Реализует паттерн Singleton.
    /// </summary>
    public class MainMenuService : IAsyncService
    {
        /// <summary>
        /// Single shared instance, created with the type.
        /// </summary>
        private static MainMenuService m_instance = new MainMenuService();
        public static MainMenuService getInstance() { return m_instance; }

        private AsyncStatus m_status = new AsyncStatus();


        private List<IComponent> m_components = new List<IComponent>();
        public List<IComponent> Components
        {
            get { return m_components; }
            set { m_components = value; }
        }

        /// <summary>
        /// Номер обновляемого компонента.
        /// Переход к следующему компоненту осуществляется
        /// при завершении обновления текущего компонента,
        /// или же при остановке/вылете одного из них.
        /// </summary>
        private int m_currentComponentId = 0;

        /// <summary>
        /// Стек текущих вызовов обновлений компонента
        /// </summary>
        private Stack<Object> m_asyncsInProgress = new Stack<Object>();

        #region IAsyncService Members
        public event AsyncServiceDelegate AsyncStatusChanged;

        #region Raise Method
        private void RaiseStatusChanged()
        {
            if (AsyncStatusChanged != null)
                AsyncStatusChanged(this, m_status);
        }
        #endregion

        public AsyncStatus getStatus() { return m_status; }
        #endregion

        /// <summary>
        /// m_currentComponentId is one past the running component, so 0 means nothing runs and the
        /// call does nothing. Only IUpdateable services are started, so the cast holds.
        /// </summary>
        public void CancelUpdateAll()
        {
            if (m_currentComponentId != 0)
            {
                IComponent curComponent = m_components[m_currentComponentId - 1];
                IUpdateable currentService = (IUpdateable)curComponent.getService();
                ((IAsyncService)currentService).AsyncStatusChanged -= new AsyncServiceDelegate(MainMenuService_AsyncStatusChanged);
                currentService.cancelUpdate();
                m_asyncsInProgress.Clear();
                updateStoped();
            }
        }

		private void updateStoped()
		{
			m_currentComponentId = 0;

			m_status.isInProcess = false;
			m_status.Message = "";

			RaiseStatusChanged();
		}

        /// <summary>
        /// Обновить все компоненты.
        /// </summary>
        public void UpdateAll()
        {
            // Waits while the current component still has calls in progress; its completion event
            // calls back here.
            if (m_asyncsInProgress.Count > 0)
                return;

            // Если компоненты еще остались
            if (m_currentComponentId < m_components.Count)
            {
                IComponent currentComponent = m_components[m_currentComponentId];
                // Advanced before update() so later events, cancel and the recursive calls find
                // this component at m_currentComponentId - 1. Null, non-async and non-updateable
                // components are skipped by recursing.
                m_currentComponentId++;
                if ( // Если компонент есть
                     (currentComponent != null) &&
                     // И он является асинхронным сервисом
                     (currentComponent.getService() is IAsyncService) )
                {
                    IAsyncService currentService = (IAsyncService)currentComponent.getService();
                    // И он является обновляемым компонентом
                    if ((currentService is IUpdateable) && (currentService != null))
                    {
						// Подписались на него.
						currentService.AsyncStatusChanged += new AsyncServiceDelegate(MainMenuService_AsyncStatusChanged);
						// Subscribed before update() so status events raised during the call are
						// caught. A WebException stops the whole chain first, then is reported.
						try
						{
						(currentService as IUpdateable).update();
						}
						catch (WebException e)
						{
							CancelUpdateAll();
							ExceptionHandler.Handle(this, e);
						}
                    }
                    else
                        UpdateAll();
                }
                else
                    UpdateAll();
            }
            else
				updateStoped();
        }

        /// <summary>
        /// An exception from any component stops the whole run. Each start event pushes its sender
        /// and each finish event pops one; the component counts as done and is unsubscribed when
        /// the stack is empty, and UpdateAll then moves to the next one.
        /// </summary>
        private void MainMenuService_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            if (status.Exception != null)
            {
                ExceptionHandler.Handle(sender, status.Exception);
            CancelUpdateAll();// Останавливаем обновления
        }
            else
            {
                // Иначе (else) все правильно

            // Будем писать в статус текущую связь и обновление
            IComponent curComponent = m_components[m_currentComponentId - 1];

            if (status.isInProcess)
            {
                m_asyncsInProgress.Push(sender);
                m_status.Message = "Обновление " + curComponent.getTitle();
                m_status.isInProcess = true;
            }
            else // The opposite event
            {
                if (m_asyncsInProgress.Count > 0)
                    m_asyncsInProgress.Pop();
                if (m_asyncsInProgress.Count == 0)
                {
                    m_status.Message = "";
                    m_status.isInProcess = false;
                    (curComponent.getService() as IAsyncService).AsyncStatusChanged -= new AsyncServiceDelegate(MainMenuService_AsyncStatusChanged);
                }

                // При получении события о том, что компонент обновил информацию,
                // нам нужно перейти / начать загрузку следущего компонента.
                UpdateAll();
            }

                RaiseStatusChanged();
            }
        }
    }
}
