/*
 * Runs an id-indexed table of states, each with optional enter, tick and exit delegates. Callers
 * size the table with Reset, fill slots with RegisterState and reserve a state. The owner calls
 * Tick every frame, which first performs any reserved transition by exiting the old state and
 * entering a freshly created one, then ticks the current state. A reservation made during that
 * frame's enter or tick exits the current state in the same Tick, and the reserved state is
 * entered on the next Tick.
 */
using System;

using System.Collections.Generic;
 

/// <summary>
/// ステートマシン
/// </summary>
public class StateMachine : EngineBehaviour
{
	public int CurrentStateId {
		get { return this.currentState != null ? this.currentState.StateId : -1; }
	}

	public State CurrentState {
		get { return this.currentState; }
	}

	public int PreviousStateId { 
		get { return this.previousStateId; } 
	}

	public int ReservedStateId { 
		get { return this.reservedStateId; } 
	}


	private State currentState;
	/// <summary>
	/// Defaults to 0, so the first Tick enters state 0 without any ReserveState call, provided slot
	/// 0 is registered.
	/// </summary>
	private int reservedStateId;
	/// <summary>
	/// -1 means there is no previous state.
	/// </summary>
	private int previousStateId = -1;

	private List<StateInfo> stateInfoList = new List<StateInfo>();
	 

	/// <summary>
	/// ステートハンドラメソッドのデリゲート型
	/// <para>ステートマシンの現在のステートによって呼び分けられる。</para>
	/// </summary>
	public delegate void StateMethod(StateMachine stateMachine);

	/// <summary>
	/// ステート定義情報
	/// </summary>
	public class StateInfo
	{ 
		private string name;
		private int nameHash;

		private StateMethod enterMethod;
		private StateMethod tickMethod;
		private StateMethod exitMethod;

		public StateInfo(string name, StateMethod enterMethod, StateMethod tickMethod, StateMethod exitMethod) {
			this.name = name;
			this.nameHash = name.GetHashCode();

			this.enterMethod = enterMethod;
			this.tickMethod = tickMethod;
			this.exitMethod = exitMethod;
		}

		public string Name { get { return this.name; } }

		public int NameHash { get { return this.nameHash; } }

		public StateMethod EnterMethod { get { return this.enterMethod; } }

		public StateMethod TickMethod { get { return this.tickMethod; } }

		public StateMethod ExitMethod { get { return this.exitMethod; } }
	}


	/// <summary>
	/// ステート定義情報のIDを指定して、ステート定義情報を返します。
	/// </summary>
	/// <param name="stateId">ステートID</param>
	/// <returns>ステート定義情報</returns>
	public StateInfo GetStateInfo(int stateId) {
		// Ids at or past the table size return null, and so do slots Reset left unfilled.
		if (stateId < this.stateInfoList.Count) {
			return this.stateInfoList[stateId];
		}
		return null;
	}

	/// <summary>
	/// このステートマシンに登録されている全てのステートを削除して初期化します。
	/// </summary>
	public void Reset(int stateCount) {
		EngineBehaviour.TraceLog();
		// Reset(3) gives slots 0 to 2, each null, and RegisterState can fill only those ids.
		this.stateInfoList = new List<StateInfo>(stateCount);
		for (int i=0; i<stateCount; i++) {
			this.stateInfoList.Add(null);
		}
	}

	/// <summary>
	/// ステートマシンに新しいステートを登録します。
	/// </summary>
	/// <param name="id">新しいステートに割り当てる一意な識別子</param>
	/// <param name="name">新しいステートに割り当てる一意な名前</param>
	/// <param name="enterMethod">ステートに入った時に呼ぶメソッド</param>
	/// <param name="tickMethod">ステートが継続している期間、毎フレーム呼ぶメソッド</param>
	/// <param name="exitMethod">ステートから抜けた時に呼ぶメソッド</param>
	/// <returns>登録結果</returns>
	public bool RegisterState(int id, string name, StateMethod enterMethod, StateMethod tickMethod, StateMethod exitMethod) {
		EngineBehaviour.TraceLog();
		if (id >= this.stateInfoList.Count) {
			return false;
		}
		// A name already in use is refused. An id whose slot is already filled is overwritten when
		// the name is new.
		if (this.GetStateId(name) >= 0) {
			return false;
		}

		this.stateInfoList[id] = new StateInfo(name, enterMethod, tickMethod, exitMethod);
		return true;
	}

	/// <summary>
	/// ステートマシンに次に遷移するステートを予約します。
	/// <para>ステートの遷移は、Ticｋメソッドによってこのステートマシンが動作した時に行われます。</para>
	/// </summary>
	/// <param name="id">次に遷移するステートの識別子</param>
	/// <returns>予約結果</returns>
	public bool ReserveState(int id) {
 
		// No check is made. Passing -1 cancels a pending reservation, because Tick acts only on
		// ids of 0 or more. An unregistered id leaves the machine with no current state.
		this.reservedStateId = id;
		return true;
	}

	/// <summary>
	/// ステートマシンを動作させるメソッド。
	/// </summary>
	public void Tick() {

		if (this.reservedStateId >= 0) {

			if (this.currentState != null) {
				this.currentState.Exit(this);
				// Set after Exit and before createState, so the new State captures it: moving from
				// 1 to 2 gives the new state a PreviousStateId of 1.
				this.previousStateId = this.CurrentStateId;
			}

			int newStateId = this.reservedStateId;
			// Cleared before Enter, so an enter handler may reserve again; that reservation is
			// handled after the tick below.
			this.reservedStateId = -1;

			this.currentState = this.createState(newStateId);
			if (this.currentState != null) {
				this.currentState.Enter(this);
			}
		}

		if (this.currentState != null) {
			this.currentState.Tick(this);
		}

		// With no current state, the next transition skips Exit and only enters the reserved
		// state.
		if (this.reservedStateId >= 0) {

			if (this.currentState != null) {
				this.currentState.Exit(this);
			}

			this.previousStateId = this.CurrentStateId;
			this.currentState = null;

		}

	}

	/// <summary>
	/// ステートと、ステートで処理を行うメソッドのクラス
	/// </summary>
	public class State
	{
		private StateInfo stateInfo;
		private float stateTime;
		private int stateId = -1;
		private int previousStateId = -1;

		/// <summary>
		/// Snapshots the machine's previous id at creation; later transitions do not change it.
		/// </summary>
		public State(StateMachine stateMachine, int stateId) {
			this.stateId = stateId;
			this.previousStateId = stateMachine.PreviousStateId;
			this.stateInfo = stateMachine.GetStateInfo(stateId);
		}

		public int StateId { get { return this.stateId; } }

		public int PreviousStateId { get { return this.previousStateId; } }

		public int Step { get; set; }

		public StateInfo Info { get { return this.stateInfo; } }

		public float StateTime { get { return this.stateTime; } }

		public void Enter(StateMachine stateMachine) {
			if (this.Info.EnterMethod != null) {
				this.Step = 0;
				this.stateTime = 0f;
				this.Info.EnterMethod(stateMachine);
			}
		}

		public void Tick(StateMachine stateMachine) {
			if (this.Info.TickMethod != null) {
				this.Info.TickMethod(stateMachine);
			}
			// Time is added after the tick handler, so StateTime reads 0 during the first tick.
			this.stateTime += Engine.GameDeltaTime;
		}

		public void Exit(StateMachine stateMachine) {
			if (this.Info.ExitMethod != null) {
				this.Info.ExitMethod(stateMachine);
			}
		}
	}

	public int GetStateId(string name) {
		// The hash is compared first as a quick reject, and the full name comparison guards
		// against hash collisions.
		int hash = name.GetHashCode();
		for (int i = 0; i < this.stateInfoList.Count; i++) {
			if (this.stateInfoList[i] != null && this.stateInfoList[i].NameHash == hash && this.stateInfoList[i].Name == name) {
				return i;
			}
		}
		return -1;
	}

	private State createState(int stateId) {
		StateInfo stateInfo = this.GetStateInfo(stateId);
		// An unregistered id yields no State, leaving currentState null.
		if (stateInfo == null) {
			return null;
		}
		return new State(this, stateId);
	}
}
