{
 "deviceName": "Модуль вывода МВЫ-4",
 "firmwareVersion": "3.1",
 "algorithm": { "group": "", "name": "", "number": "", "version": "" },
 "catalogues": [
  {
   "name": "Выходы",
   "accessRights": "Read",
   "parameters": [
    { "kind": "bool", "name": "Выход 1", "accessRights": "Write", "modbusInfo": { "address": 0, "sizeBytes": 2 }, "defaultValue": false },
    { "kind": "bool", "name": "Выход 2", "accessRights": "Write", "modbusInfo": { "address": 2, "sizeBytes": 2 }, "defaultValue": false },
    { "kind": "unsigned", "name": "Время импульса", "accessRights": "ReadWrite", "modbusInfo": { "address": 4, "sizeBytes": 2 }, "deviceValue": "250", "defaultValue": "100", "minValue": "10", "maxValue": "10000", "suffix": "мс" }
   ]
  },
  {
   "name": "Сеть",
   "accessRights": "Read",
   "parameters": [
    { "kind": "ipAddress", "name": "IP-адрес", "accessRights": "Read", "modbusInfo": { "address": 20, "sizeBytes": 4 } }
   ]
  }
 ]
}
