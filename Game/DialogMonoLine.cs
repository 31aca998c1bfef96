/// <summary>
/// Dialog line asset whose text entries can be rebuilt from a CSV text asset, each row giving a
/// text key and a letter code for its flags.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "Dialog Monolog Line", menuName = "CyberHook/Dialog/Monolog Line", order = 2)]
public class DialogMonoLine : DialogLine{
	
	private void ImportTextFile(UnityEngine.TextAsset file){
			try{
				var lines = CSVReader.Read(file, 2);

				LineTextKeys = new DialogTextLine[lines.Count];
				
				for(int i = 0; i < lines.Count; i++){

					for(int j = 0; j < lines[i].Length; j++){
						lines[i][j] = lines[i][j] ?? "";
					}

					// Letters in the second cell set the flags, case-insensitive: "SB" gives
					// skippable and blocking but not additive.
					DialogTextLine currentLine = new DialogTextLine(
						lines[i][0], 
						lines[i][1].ToLower().Contains("a"),
						lines[i][1].ToLower().Contains("s"),
						lines[i][1].ToLower().Contains("b"));
					LineTextKeys[i] = currentLine;
				}
				UnityEngine.Debug.Log($"Done Importing {lines.Count} lines.");
			} catch(System.Exception ex){
				UnityEngine.Debug.LogError("Failed to import file as CSV");
				UnityEngine.Debug.LogError(ex.Message);
			}
	}
}
