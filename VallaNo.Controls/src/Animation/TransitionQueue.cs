/*
 * Plays queued reveal/obscure storyboard transitions one at a time. Enqueue wraps its arguments in
 * a TransitionEdict and starts it only when the queue is idle. When an edict finishes, its
 * Completed handler removes the head, raises this queue's Completed with that edict, and starts
 * the next one. The running flag keeps a second edict from starting while one is still playing.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace VallaNo.Windows.Animation
{
	public sealed class TransitionQueue : Queue<TransitionEdict>
	{
		bool running;

		public event EventHandler<TransitionEventArgs> Completed;
		
		public void Enqueue(FrameworkElement revealElement, Storyboard reveal, FrameworkElement obscureElement, Storyboard obscure, object userState)
		{
			TransitionEdict edict = new TransitionEdict(revealElement, reveal, obscureElement, obscure, userState);
			edict.Completed += OnCompleted;
			base.Enqueue(edict);
			if (!running)
			{
				Begin();
			}
		}

		void OnCompleted(object sender, EventArgs e)
		{
			running = false;
			TransitionEdict edict = sender as TransitionEdict;
			if (edict != null)
			{ 
				// Unsubscribing here means a finished edict no longer calls back into this queue.
				edict.Completed -= OnCompleted;
			}
			Dequeue();
			if (Completed != null)
			{
				Completed(this, new TransitionEventArgs(edict));
			}
			Begin();
		}

		public void Begin()
		{
			if (Count > 0)
			{
				if (!running)
				{
					running = true;
					Peek().Begin();
				}
			}
			else
			{
				running = false; // empty at idle.
			}
		}
	}
	public sealed class TransitionEventArgs : EventArgs
	{
		public readonly TransitionEdict Edict;
		public TransitionEventArgs(TransitionEdict edict) :
			base()
		{
			Edict = edict;
		}
	}
}
