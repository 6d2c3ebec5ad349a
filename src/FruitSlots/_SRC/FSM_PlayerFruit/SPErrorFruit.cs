/*
 * Shows the error that GoToError stored and then leaves for the recorded return state. It leaves
 * either through the GoBack call registered with AddOne and 1.5, or on any key release. The return
 * state is cleared after it is read, and an empty value falls back to "Ready".
 */
using FruitSlots._SRC.Core;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using SolreTec.Common.Models;
using SolreTec.Sounds;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class SPErrorFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "Error";

        public SPErrorFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            AddExit(ExitThis);
            AddOne(GoBack, 1.5f);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            // Clears the highlighted sector while the error is shown.
            SelectSector = 0;
            Model.Set(this.Field("ErrorVisible"), true);
        }

        private void ExitThis()
        {
            Model.Set(this.Field("ErrorVisible"), false);
        }

        public void GoBack()
        {
            GoNextState();
        }
        
        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Any key release, whatever the key, closes the error.
            if (!value) GoBack();
        }

        private void GoNextState()
        {
            var nextState = Model.GetString(this.Field("NextErrorState"));
            // Clearing the value means a later error with no return state goes back to "Ready".
            Model.Set(this.Field("NextErrorState"), null);
            Parent.Change(string.IsNullOrEmpty(nextState) ? "Ready" : nextState);
        }
    }
}
