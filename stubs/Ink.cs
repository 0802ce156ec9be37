// A replacement for inkle's ink runtime (Ink.Runtime) in C#: only the members that the scripts
// call. Each one hands on to inkjs, inkle's ink runtime in JavaScript (the npm package, embedded
// from node_modules/inkjs/dist/ink.js), run by the Jint interpreter.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    public class Story
    {
        private static Engine engine;
        private readonly JsValue story;

        public Story(string jsonString)
        {
            if (engine == null)
            {
                using var reader = new StreamReader(typeof(Story).Assembly.GetManifestResourceStream("ink.js"));
                engine = new Engine().Execute(reader.ReadToEnd());
            }
            story = engine.Construct(engine.GetValue("inkjs").Get("Story"), jsonString);
            variablesState = new VariablesState(story.Get("variablesState"));
        }

        public bool canContinue => story.Get("canContinue").AsBoolean();

        public List<Choice> currentChoices => story.Get("currentChoices").AsArray().Select(choice => new Choice { text = choice.Get("text").AsString() }).ToList();

        public VariablesState variablesState { get; }

        public string Continue() => Call(story, "Continue").AsString();

        public void ChooseChoiceIndex(int choiceIdx) => Call(story, "ChooseChoiceIndex", choiceIdx);

        public void ChoosePathString(string path, bool resetCallstack = true) => Call(story, "ChoosePathString", path, resetCallstack);

        internal static JsValue Call(JsValue target, string method, params object[] arguments)
        {
            return engine.Invoke(target.Get(method), target, arguments);
        }
    }

    public class Choice
    {
        public string text { get; set; }
    }

    public class VariablesState
    {
        private readonly JsValue state;

        internal VariablesState(JsValue state)
        {
            this.state = state;
        }

        /// <summary>
        /// A global variable of the story; numbers come back as double.
        /// </summary>
        public object this[string variableName]
        {
            get => Story.Call(state, "$", variableName).ToObject();
            set => Story.Call(state, "$", variableName, value);
        }
    }
}
