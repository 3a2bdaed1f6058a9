/*
 * Holds one parsed command: its tag line, command character, table, variable and counter names,
 * and column alias, plus indexes into the table, counter and column arrays that are filled in
 * later. The constructor stores the variable name as both TableName and VariableName and sets
 * every index to -1, which means unresolved.
 */
namespace ReadData {
    public class Cmd {
        public string Line            { get; set; }
        public char   Command         { get; set; }
        public string TableName       { get; set; }
        public string VariableName    { get; set; }
        public string CounterName     { get; set; }
        public string CounterVariable { get; set; }
        public string Alias           { get; set; }

        public int ResolvedTable    { get; set; }
        public int ResolvedCounter  { get; set; }
        public int ResolvedVariable { get; set; }

        public Cmd(string line, char command, string variableName, string counterVariable, string counterName, string alias) {
            Line            = line;
            Command         = command;
            TableName       = variableName;
            VariableName    = variableName;
            CounterName     = counterName;
            CounterVariable = counterVariable;
            Alias           = alias;

            ResolvedTable    = -1;
            ResolvedCounter  = -1;
            ResolvedVariable = -1;
        }
    }
}
