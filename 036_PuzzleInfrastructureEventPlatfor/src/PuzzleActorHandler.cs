using Akka.Actor;
using Puzzle.Predefine.Constants;
using System;

namespace Puzzle.Infrastructure.EventPlatform.Akka
{
    /// <summary>
    /// Base of the handlers that own actors: they create them in the program's one actor system,
    /// made on first use.
    /// </summary>
    public abstract class PuzzleActorHandler
    {
        private static readonly Lazy<ActorSystem> actorSystem =
            new Lazy<ActorSystem>(() => ActorSystem.Create(PuzzleConstant.AkkaActorSystemName));

        protected static ActorSystem ActorSystem
        {
            get { return actorSystem.Value; }
        }

        /// <summary>
        /// Where actors send their diagnostic statements; none (null) unless a diagnostic
        /// collector sets it.
        /// </summary>
        public static IActorRef DiagnosticActorRef { get; set; }
    }
}
