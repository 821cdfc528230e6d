using UnityEngine;
using System;

namespace RenvoVex
{
    /// <summary>
    /// Runs one player state at a time; on a switch the old state is kept as the stopping state and
    /// updated until it reports stopped, then the new state is started.
    /// </summary>
    public class PlayerStateMachine : MonoBehaviour
    {
        private PlayerState currentState;
        private PlayerState stoppingState;
        
        private void Awake()
        {
            Reset();
        }

        public void Reset()
        {
            stoppingState = null;
            currentState = new PlayerStateFree();
            currentState.Start(GetComponent<PlayerBase>());
        }

        /// <summary>
        /// While a state is stopping, the new current state gets no PreUpdate or Update; its Start
        /// runs on the first frame after the old one reports stopped.
        /// </summary>
        public void UpdateState(float dt)
        {
            if (stoppingState == null)
            {
                currentState.PreUpdate();
                currentState.Update(dt);
            }
            else if (stoppingState.stopped)
            {
                stoppingState = null;
                currentState.Start(GetComponent<PlayerBase>());
            }
            else
            {
                stoppingState.PreUpdate();
                stoppingState.Update(dt);
            }
        }

        public void FixedUpdateState(float dt)
        {
            if(stoppingState == null)
            {
                currentState.FixedUpdate(dt);
            }
            else
            {
                stoppingState.FixedUpdate(dt);
            }
        }

        /// <summary>
        /// If a state is already stopping, that one keeps finishing and the replaced current state
        /// is dropped without Stop, since it was never started.
        /// </summary>
        public void SetNewState(PlayerState newState)
        {
            if (newState == null)
            {
                throw new ArgumentNullException("newState", "The new state can't be null!");
            }

            // Stop is called exactly once per stopping state, so a later switch during the stop
            // does not restart it.
            if (stoppingState == null && currentState != null)
            {
                stoppingState = currentState;
                stoppingState.Stop();
            }

            currentState = newState;
        }

        /// <summary>
        /// Only set a new state if the current state is of the FromT type.
        /// </summary>
        /// <returns>True if the state was changed. False if not.</returns>
        /// <param name="newState">New state.</param>
        public bool Transition<FromT>(PlayerState newState) where FromT : PlayerState
        {
            if (newState == null)
            {
                throw new ArgumentNullException("newState", "The new state can't be null!");
            }

            // The check is against the pending current state, not the stopping one, so a
            // transition can succeed while an earlier switch is still stopping.
            if(currentState is FromT)
            {
                if (stoppingState == null)
                {
                    stoppingState = currentState;
                    stoppingState.Stop();
                }

                currentState = newState;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check whether the player is currently in the specified state.
        /// </summary>
        public bool In<StateT>() where StateT : PlayerState
        {
            return currentState is StateT;
        }

        /// <summary>
        /// Check whether the player is currently stopping the specified state.
        /// </summary>
        public bool InStopping<StateT>() where StateT : PlayerState
        {
            return stoppingState is StateT;
        }

        /// <summary>
        /// Gets a value indicating whether the player is switching states.
        /// </summary>
        public bool stopping
        {
            get { return stoppingState != null; }
        }

        /// <summary>
        /// Gets the current state.
        /// </summary>
        public PlayerState state
        {
            // During a switch this returns the state still finishing, not the one that will start
            // next.
            get { return ((stoppingState != null) ? stoppingState : currentState); }
        }
    }
}
