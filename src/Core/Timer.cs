/*
 * Counts down in milliseconds, polled through Logic with Time.time as the clock. It fires first
 * after startTime, then every interval, until leftCount reaches zero. Start must come first.
 */
using UnityEngine;

namespace Core{
	public class Timer{
		//间隔,单位毫秒
		public int interval;
		//起始时间
		public int startTime;
		//触发次数
		private int count;
		//剩余触发的次数
		public int leftCount;
		//剩余时间
		private int leftTime;
		//logic上一次时间点
		private float lastTime;
		//是否开始
		public bool started;
		
		/// <summary>
		/// A count of -1 only moves further below zero with each firing, so the timer keeps running
		/// rather than stopping on a count.
		/// </summary>
		public Timer(int interval) : this(interval, -1){
		}
		
		public Timer(int interval, int count) : this(interval, interval, count){
		}

		public Timer(int interval, int startTime, int count){
			this.interval = interval;
			this.startTime = startTime;
			this.count = count;
			Reset();
		}

		public void Reset(){
			started = false;
			leftCount = count;
			leftTime = startTime;
		}

		/// <summary>
		/// Resetting lastTime here means time spent paused is not counted.
		/// </summary>
		public void Start(){
			if(started){
				return;
			}
			
			started = true;
			
			lastTime = Time.time;
		}

		public void Stop(){
			leftCount = 0;
			
			started = false;
		}

		public void Pause(){
			started = false;
		}

		public bool Logic(){
			if(started == false){
				return false;
			}
			
			if(leftCount == 0){
				Stop();
				return false;
			}
			
			if(leftCount != 0){
				float curTime = Time.time;
				// Only whole milliseconds are taken, and lastTime moves by exactly that amount, so
				// the leftover fraction carries into the next call.
				int elapsed = (int)((curTime - lastTime) * 1000);
				leftTime -= elapsed;
				lastTime += elapsed / 1000f;
				
				// Fires at most once per call. After a long gap leftTime stays negative, and the
				// next calls fire again.
				if(leftTime < 0){
					leftCount--;
					leftTime += this.interval;
					
					return true;
				}
			}
			
			return false;
		}
	}//class
}//namespace
