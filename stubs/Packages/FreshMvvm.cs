// Stand-in for FreshMvvm (not served here): page models, the resolver that finds a page model's page through the
// mapper, named navigation containers and the CoreMethods that the page models call.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }

    public static class FreshPageModelResolver
    {
        public static IFreshPageModelMapper PageModelMapper { get; set; }

        public static Page ResolvePageModel<T>() where T : FreshBasePageModel => ResolvePageModel(typeof(T));

        /// <summary>
        /// Both objects are made with Activator, not resolved through FreshMvvm's IoC container, so
        /// the page model and the page each need a public parameterless constructor.
        /// </summary>
        internal static Page ResolvePageModel(Type typPageModel)
        {
            var objPageModel = (FreshBasePageModel)Activator.CreateInstance(typPageModel);
            var pgPage = (Page)Activator.CreateInstance(Type.GetType(PageModelMapper.GetPageTypeName(typPageModel), true));
            objPageModel.CurrentPage = pgPage;
            objPageModel.CoreMethods = new PageModelCoreMethods(pgPage, objPageModel);
            pgPage.Appearing += (s, e) => objPageModel.SendViewIsAppearing(s, e);
            pgPage.Disappearing += (s, e) => objPageModel.SendViewIsDisappearing(s, e);
            pgPage.BindingContext = objPageModel;
            return pgPage;
        }
    }

    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Page CurrentPage { get; set; }
        public PageModelCoreMethods CoreMethods { get; set; }
        public string CurrentNavigationServiceName { get; set; }

        protected void RaisePropertyChanged([CallerMemberName] string strPropertyName = null)
        {
            Application.Touch();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e) { }
        protected virtual void ViewIsDisappearing(object sender, EventArgs e) { }

        internal void SendViewIsAppearing(object sender, EventArgs e) => ViewIsAppearing(sender, e);
        internal void SendViewIsDisappearing(object sender, EventArgs e) => ViewIsDisappearing(sender, e);
    }

    public class FreshNavigationContainer : NavigationPage
    {
        static readonly ConcurrentDictionary<string, FreshNavigationContainer> ms_dicContainers = new ConcurrentDictionary<string, FreshNavigationContainer>();

        public FreshNavigationContainer(Page pgRoot, string strNavigationServiceName) : base(pgRoot)
        {
            ms_dicContainers[strNavigationServiceName] = this;
            ((FreshBasePageModel)pgRoot.BindingContext).CurrentNavigationServiceName = strNavigationServiceName;
        }

        internal static FreshNavigationContainer Get(string strName) => ms_dicContainers[strName];
    }

    public class PageModelCoreMethods
    {
        readonly Page m_pgPage;
        readonly FreshBasePageModel m_objPageModel;

        public PageModelCoreMethods(Page pgPage, FreshBasePageModel objPageModel)
        {
            m_pgPage = pgPage;
            m_objPageModel = objPageModel;
        }

        public Task DisplayAlert(string strTitle, string strMessage, string strCancel) => m_pgPage.DisplayAlert(strTitle, strMessage, strCancel);

        public Task<bool> DisplayAlert(string strTitle, string strMessage, string strAccept, string strCancel)
        {
            return m_pgPage.DisplayAlert(strTitle, strMessage, strAccept, strCancel);
        }

        /// <summary>
        /// blnAnimate is ignored and PushAsync always runs with its default animation, unlike
        /// FreshMvvm, which passes the flag on.
        /// </summary>
        public Task PushPageModel<T>(bool blnAnimate = true) where T : FreshBasePageModel
        {
            Page pgPage = FreshPageModelResolver.ResolvePageModel(typeof(T));
            ((FreshBasePageModel)pgPage.BindingContext).CurrentNavigationServiceName = m_objPageModel.CurrentNavigationServiceName;
            return FreshNavigationContainer.Get(m_objPageModel.CurrentNavigationServiceName).PushAsync(pgPage);
        }

        /// <summary>
        /// objData, blnModal and blnAnimate are all ignored and the top page of the container is
        /// always popped, whereas FreshMvvm hands objData to the page model underneath and pops a
        /// modal page when blnModal is set.
        /// </summary>
        public Task PopPageModel(object objData, bool blnModal = false, bool blnAnimate = true)
        {
            return FreshNavigationContainer.Get(m_objPageModel.CurrentNavigationServiceName).PopAsync();
        }
    }
}
