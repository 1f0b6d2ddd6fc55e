/*
 * Tests Func's message routing. RegisterMessage ties a receiver to a message name, and SendMessage
 * calls OnFrameworkMessageEx on each receiver of that name with the sender, type, data and name.
 * UnRegisterMessage drops one name, and UnRegisterAllMessage drops every name. The registrations
 * are static, so each test unregisters its receivers before it ends.
 */
using System;
using System.Collections.Generic;
using I4Framework;
using Xunit;

namespace Client.Tests.I4Framework
{
    [Collection("I4Framework")]
    public class MessageTests
    {
        /// <summary>A receiver as the framework apps write them.</summary>
        private class Receiver
        {
            /// <summary>
            /// Each delivery is kept as its four arguments, in call order.
            /// </summary>
            public readonly List<Tuple<object, Define.MessageType, object, object>> Received =
                new List<Tuple<object, Define.MessageType, object, object>>();

            public bool Throw;

            public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
            {
                Received.Add(Tuple.Create(sender, MsgType, MsgData, Group));
                if (Throw) throw new InvalidOperationException("handler failed");
            }
        }

        [Fact]
        public void AMessageReachesEveryReceiverRegisteredForItsNameAndNoOther()
        {
            Receiver registered = new Receiver(), alsoRegistered = new Receiver(), other = new Receiver();
            object sender = new object();
            Func.RegisterMessage(registered, "OrderManager_SetFilter");
            // The same receiver registered twice for one name still receives the message once.
            Func.RegisterMessage(registered, "OrderManager_SetFilter", false);
            Func.RegisterMessage(alsoRegistered, "OrderManager_SetFilter", false);
            Func.RegisterMessage(other, "OrderManager_ListType");

            Func.SendMessage(sender, Define.MessageType.REGULAR_DELEGATE, "TXF", "OrderManager_SetFilter");

            Assert.Single(registered.Received);
            // The group argument a receiver gets is the message name itself.
            Assert.Equal(Tuple.Create(sender, Define.MessageType.REGULAR_DELEGATE, (object)"TXF", (object)"OrderManager_SetFilter"), registered.Received[0]);
            Assert.Single(alsoRegistered.Received);
            Assert.Empty(other.Received);

            Func.UnRegisterMessage(registered, "OrderManager_SetFilter");
            Func.UnRegisterAllMessage(alsoRegistered);
            Func.UnRegisterAllMessage(other);
            // With all three receivers unregistered, this send reaches none of them, so the counts
            // stay at one.
            Func.SendMessage(sender, Define.MessageType.Notify, null, "OrderManager_SetFilter");
            Assert.Single(registered.Received);
            Assert.Single(alsoRegistered.Received);
        }

        [Fact]
        public void AFailingOrHandlerlessReceiverDoesNotStopTheOthers()
        {
            Receiver failing = new Receiver { Throw = true }, after = new Receiver();
            // A plain object with no OnFrameworkMessageEx, registered first for the name.
            object handlerless = new object();
            using (new FrameworkTestFolder())
            {
                Func.RegisterMessage(handlerless, "PositionTracker_ResetToDefault");
                Func.RegisterMessage(failing, "PositionTracker_ResetToDefault");
                Func.RegisterMessage(after, "PositionTracker_ResetToDefault");

                // The handlerless object and the throwing receiver both come before "after", which
                // still receives the message.
                Func.SendMessage(this, Define.MessageType.Action, null, "PositionTracker_ResetToDefault");

                Assert.Single(failing.Received);
                Assert.Single(after.Received);
                // Removed so these registrations do not reach other tests in the collection.
                Func.UnRegisterAllMessage(handlerless);
                Func.UnRegisterAllMessage(failing);
                Func.UnRegisterAllMessage(after);
            }
        }
    }
}
