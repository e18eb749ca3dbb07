/*
 * Holds a batch of JSON strings and deserializes each into a StreamData with Newtonsoft.Json,
 * keeping array order.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class ReceiveStreamData : SmartfoxData{
	
	public string[] stream;

	public ReceiveStreamData() : base(){}

	public StreamData[] GetStreamData(){
		StreamData[] streamDatas = new StreamData[this.stream.Length];
		for(int i = 0; i < this.stream.Length; i++){
			streamDatas [i] = JsonConvert.DeserializeObject<StreamData> (stream [i]);
		}
		return streamDatas;
	}
}
