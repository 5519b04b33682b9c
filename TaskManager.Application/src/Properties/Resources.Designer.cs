namespace TaskManager.Application.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TaskManager.Application.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Путь к выполняемому файлу слишком большой.
        /// </summary>
        internal static string FilePathIsGreaterThanAllowed {
            get {
                return ResourceManager.GetString("FilePathIsGreaterThanAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторный запуск программы взаимосвязанных задач.
        /// </summary>
        internal static string MultiProgramCall_IsForbidden {
            get {
                return ResourceManager.GetString("MultiProgramCall_IsForbidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторный вызов.
        /// </summary>
        internal static string MultiProgramCalls {
            get {
                return ResourceManager.GetString("MultiProgramCalls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перейти выполнению программы.
        /// </summary>
        internal static string ProgramLink {
            get {
                return ResourceManager.GetString("ProgramLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на circle warning.
        /// </summary>
        internal static string ProgramLinkWithMultiCallErrorImage {
            get {
                return ResourceManager.GetString("ProgramLinkWithMultiCallErrorImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на name.close.
        /// </summary>
        internal static string ProgramLinkWithProgramNotExistErrorImage {
            get {
                return ResourceManager.GetString("ProgramLinkWithProgramNotExistErrorImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Программу не существует.
        /// </summary>
        internal static string ProgramNotExist {
            get {
                return ResourceManager.GetString("ProgramNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В папке с названием: &apos;{0}&apos; программа &apos;{1}&apos; не существует.
        /// </summary>
        internal static string ProgramNotFound {
            get {
                return ResourceManager.GetString("ProgramNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тестовая программа &apos;{0}&apos; была удалена или переименована.
        /// </summary>
        internal static string ProgramWasRemovedOrRenamed {
            get {
                return ResourceManager.GetString("ProgramWasRemovedOrRenamed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача &apos;{0}&apos; содержит ошибки..
        /// </summary>
        internal static string TaskHasProblemsFound {
            get {
                return ResourceManager.GetString("TaskHasProblemsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача не была создана.
        /// </summary>
        internal static string TaskWasNotCreated {
            get {
                return ResourceManager.GetString("TaskWasNotCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача не была переименована, так как она не была создана.
        /// </summary>
        internal static string TaskWasNotRenamed {
            get {
                return ResourceManager.GetString("TaskWasNotRenamed", resourceCulture);
            }
        }
    }
}
